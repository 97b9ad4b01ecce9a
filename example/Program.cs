// The start: plays the host's part (BepInEx's chainloader adds the plugin, Unity calls Awake and
// OnDestroy) and the game's part (preload end, save import) around the plugin.
using System.IO;
using System.Reflection;
using EarlyWarp;

EarlyWarpPlugin plugin = new EarlyWarpPlugin();
Call(plugin, "Awake");

LDB.techs = new TechProtoSet(
    new TechProto { ID = 1001, UnlockFunctions = new[] { 1 }, UnlockValues = new[] { 1.0 } },
    new TechProto { ID = 1704, UnlockFunctions = new[] { 22 }, UnlockValues = new[] { 1.0 } },
    new TechProto { ID = 3404, UnlockFunctions = new[] { 15, 17 }, UnlockValues = new[] { 0.5, 1.0 } });
LDB.techs.Signature = ProtoSignature_0_10_30_3100.CalculateSignature(LDB.techs);
VFPreload.InvokeOnLoadWorkEnded();

// A save with tech 1704 researched and the warp drive off: pool slot 0 stays empty; slot 1 holds a
// stellar station below 50, slot 2 a planetary one, slot 3 a stellar collector.
MemoryStream save = new MemoryStream();
BinaryWriter writer = new BinaryWriter(save);
writer.Write(1);
writer.Write(1704);
writer.Write(false);
writer.Write(4);
writer.Write(4);
writer.Write(false);
WriteStation(writer, 1, true, false, 20);
WriteStation(writer, 2, false, false, 0);
WriteStation(writer, 3, true, true, 0);
save.Position = 0;
new GameData().Import(new BinaryReader(save));

Call(plugin, "OnDestroy");

static void Call(EarlyWarpPlugin plugin, string method)
{
    typeof(EarlyWarpPlugin).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(plugin, null);
}

static void WriteStation(BinaryWriter writer, int gid, bool isStellar, bool isCollector, int warperMaxCount)
{
    writer.Write(true);
    writer.Write(gid);
    writer.Write(isStellar);
    writer.Write(isCollector);
    writer.Write(false);
    writer.Write(warperMaxCount);
}
