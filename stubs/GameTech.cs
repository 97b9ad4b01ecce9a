// Stand-in for the game's tech protos and preload, which don't run here: only what the plugin uses.
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;

public class TechProto
{
    public int ID;
    public int[] UnlockFunctions;
    public double[] UnlockValues;
}

public class TechProtoSet
{
    public TechProtoSet(params TechProto[] protos)
    {
        Protos = protos;
    }

    public TechProto[] Protos { get; }
    public string Signature;

    public TechProto Select(int id) => Array.Find(Protos, proto => proto.ID == id);
}

public static class LDB
{
    /// <summary>Null until the game's preload fills it.</summary>
    public static TechProtoSet techs;
}

public static class ProtoSignature_0_10_30_3100
{
    /// <summary>A hash of every proto's ID, unlock functions and unlock values, in order.</summary>
    public static string CalculateSignature(TechProtoSet set)
    {
        using MemoryStream stream = new MemoryStream();
        using BinaryWriter writer = new BinaryWriter(stream);
        foreach (TechProto proto in set.Protos)
        {
            int[] functions = proto.UnlockFunctions ?? Array.Empty<int>();
            double[] values = proto.UnlockValues ?? Array.Empty<double>();
            writer.Write(proto.ID);
            writer.Write(functions.Length);
            Array.ForEach(functions, writer.Write);
            writer.Write(values.Length);
            Array.ForEach(values, writer.Write);
        }

        writer.Flush();
        return Convert.ToHexString(SHA256.HashData(stream.ToArray()));
    }
}

public static class VFPreload
{
    /// <summary>Called by the game once its preload work has ended.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void InvokeOnLoadWorkEnded()
    {
    }
}
