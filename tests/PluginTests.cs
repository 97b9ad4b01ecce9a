/*
 * Tests the plugin through game entry points: each test runs inside a LoadedPlugin scope, then
 * imports saves or raises the preload-end event and checks what changed. The Import helper writes
 * a save in memory in the order GameData.Import reads it, so each test chooses the researched
 * techs, the station cursor and the pool. The first test also checks the logged load line, and
 * that a save imported after the scope ends is left alone.
 */
using System;
using System.IO;
using Xunit;

namespace EarlyWarp.Tests
{
    public class PluginTests
    {
        [Fact]
        public void AwakeAppliesThePatchesAndOnDestroyRemovesThem()
        {
            // Redirects all console output, which ManualLogSource writes to, so the load line can
            // be searched.
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            GameData whileLoaded;
            using (new LoadedPlugin())
            {
                whileLoaded = Import(1, new[] { 1704 });
            }

            Assert.Contains("Early Warp 1.0.0 loaded; warp slot migration target: 1704 <- function 17 from 3404.", output.ToString());
            Assert.True(whileLoaded.history.logisticShipWarpDrive);
            // The same save imported after the using block keeps the flag false, so disposing the
            // plugin took its patches off.
            Assert.False(Import(1, new[] { 1704 }).history.logisticShipWarpDrive);
        }

        [Fact]
        public void PreloadEndMovesTheWarpUnlockOnceBothTechsAreThere()
        {
            TechProto warp = new TechProto { ID = 1704, UnlockFunctions = new[] { 22 }, UnlockValues = new[] { 0.5 } };
            TechProto engine = new TechProto { ID = 3404, UnlockFunctions = new[] { 15, 17, 16 }, UnlockValues = new[] { 2.0, 1.0, 3.0 } };
            using (new LoadedPlugin())
            {
                // A preload end with no tech set, and then with 3404 missing, must move nothing
                // and leave the signature unset.
                LDB.techs = null;
                VFPreload.InvokeOnLoadWorkEnded();
                LDB.techs = new TechProtoSet(warp);
                VFPreload.InvokeOnLoadWorkEnded();
                Assert.Equal(new[] { 22 }, warp.UnlockFunctions);
                Assert.Null(LDB.techs.Signature);

                LDB.techs = new TechProtoSet(warp, engine);
                // The signature is set to the hash of the unmigrated set, so the checks below show
                // the plugin recomputed it from the changed techs.
                string before = ProtoSignature_0_10_30_3100.CalculateSignature(LDB.techs);
                LDB.techs.Signature = before;
                VFPreload.InvokeOnLoadWorkEnded();
                // Function 17 and its value 1.0 leave the middle of 3404's lists and are appended
                // to 1704's, while 15 and 16 keep their values 2.0 and 3.0.
                Assert.Equal(new[] { 22, 17 }, warp.UnlockFunctions);
                Assert.Equal(new[] { 0.5, 1.0 }, warp.UnlockValues);
                Assert.Equal(new[] { 15, 16 }, engine.UnlockFunctions);
                Assert.Equal(new[] { 2.0, 3.0 }, engine.UnlockValues);
                string after = LDB.techs.Signature;
                Assert.NotEqual(before, after);
                Assert.Equal(ProtoSignature_0_10_30_3100.CalculateSignature(LDB.techs), after);

                // The migration has run for this process: a later preload end moves nothing.
                engine.UnlockFunctions = new[] { 17 };
                engine.UnlockValues = new[] { 1.0 };
                VFPreload.InvokeOnLoadWorkEnded();
                Assert.Equal(new[] { 17 }, engine.UnlockFunctions);
                Assert.Equal(after, LDB.techs.Signature);
            }
        }

        [Fact]
        public void ImportRaisesOnlyQualifyingStationsOfSavesThatResearched1704()
        {
            StationComponent[] pool =
            {
                Station(0, true, false, false, 0),
                Station(1, true, false, false, 20),
                Station(2, false, false, false, 0),
                Station(3, true, true, false, 0),
                Station(4, true, false, true, 0),
                Station(5, true, false, false, 60),
                Station(9, true, false, false, 0),
                null,
                Station(8, true, false, false, 0),
            };
            using (new LoadedPlugin())
            {
                GameData researched = Import(8, new[] { 1001, 1704 }, pool);
                GameData unresearched = Import(8, new[] { 1001 }, pool);

                Assert.True(researched.history.logisticShipWarpDrive);
                // Only slot 1 rises, from 20 to 50. Each other slot differs from it in one way:
                // gid 0, not stellar, collector, vein collector, already 60 and not lowered, gid 9
                // in slot 6, empty, or at cursor 8.
                Assert.Equal(new[] { 0, 50, 0, 0, 0, 60, 0, -1, 0 }, WarperMaxCounts(researched));
                Assert.False(unresearched.history.logisticShipWarpDrive);
                // Without 1704 researched, the flag stays false and every count stays as written.
                Assert.Equal(new[] { 0, 20, 0, 0, 0, 60, 0, -1, 0 }, WarperMaxCounts(unresearched));
            }
        }

        private static StationComponent Station(int gid, bool isStellar, bool isCollector, bool isVeinCollector, int warperMaxCount)
        {
            return new StationComponent { gid = gid, isStellar = isStellar, isCollector = isCollector, isVeinCollector = isVeinCollector, warperMaxCount = warperMaxCount };
        }

        private static int[] WarperMaxCounts(GameData data)
        {
            // Empty slots map to -1 so they show in the expected arrays.
            return Array.ConvertAll(data.galacticTransport.stationPool, station => station?.warperMaxCount ?? -1);
        }

        /// <summary>Writes a save in the stand-in's layout, with the warp drive off, and imports it.</summary>
        private static GameData Import(int stationCursor, int[] techIds, params StationComponent[] pool)
        {
            MemoryStream save = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(save);
            writer.Write(techIds.Length);
            Array.ForEach(techIds, writer.Write);
            // The warp drive flag is always written false, so a true after import can only come
            // from the plugin.
            writer.Write(false);
            writer.Write(stationCursor);
            writer.Write(pool.Length);
            foreach (StationComponent station in pool)
            {
                // Each slot starts with a presence flag, and an empty slot writes nothing else.
                writer.Write(station != null);
                if (station != null)
                {
                    writer.Write(station.gid);
                    writer.Write(station.isStellar);
                    writer.Write(station.isCollector);
                    writer.Write(station.isVeinCollector);
                    writer.Write(station.warperMaxCount);
                }
            }

            // Rewinds the stream so GameData.Import reads from the first byte.
            save.Position = 0;
            GameData data = new GameData();
            data.Import(new BinaryReader(save));
            return data;
        }
    }
}
