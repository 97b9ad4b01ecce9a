// Stand-in for the game's save data, which doesn't run here: only what the plugin uses, and a
// save read back from a plain binary layout:
// tech count, tech ids, logisticShipWarpDrive, stationCursor, pool length, then for each slot
// whether it holds a station and, if so, its gid, isStellar, isCollector, isVeinCollector and
// warperMaxCount.
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;

public class GameData
{
    public GameHistoryData history;
    public GalacticTransport galacticTransport;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Import(BinaryReader reader)
    {
        history = new GameHistoryData();
        int techCount = reader.ReadInt32();
        for (int i = 0; i < techCount; i++)
        {
            history.unlockedTechs.Add(reader.ReadInt32());
        }

        history.logisticShipWarpDrive = reader.ReadBoolean();
        galacticTransport = new GalacticTransport { stationCursor = reader.ReadInt32() };
        galacticTransport.stationPool = new StationComponent[reader.ReadInt32()];
        for (int i = 0; i < galacticTransport.stationPool.Length; i++)
        {
            if (reader.ReadBoolean())
            {
                galacticTransport.stationPool[i] = new StationComponent
                {
                    gid = reader.ReadInt32(),
                    isStellar = reader.ReadBoolean(),
                    isCollector = reader.ReadBoolean(),
                    isVeinCollector = reader.ReadBoolean(),
                    warperMaxCount = reader.ReadInt32(),
                };
            }
        }
    }
}

public class GameHistoryData
{
    internal readonly HashSet<int> unlockedTechs = new HashSet<int>();
    public bool logisticShipWarpDrive;

    public bool TechUnlocked(int techId) => unlockedTechs.Contains(techId);
}

public class GalacticTransport
{
    public StationComponent[] stationPool;
    public int stationCursor;
}

public class StationComponent
{
    public int gid;
    public bool isStellar;
    public bool isCollector;
    public bool isVeinCollector;
    public int warperMaxCount;
}
