/*
 * Checks TechDefinitionMigration.MoveWarpUnlock directly on TechProto pairs: removal, appending,
 * value alignment, repeated calls and null arguments.
 */
using System;
using Xunit;

namespace EarlyWarp.Tests
{
    public class TechDefinitionMigrationTests
    {
        [Fact]
        public void MoveRemovesEveryOccurrenceFillsMissingValuesAndRepeatsAsNoChange()
        {
            TechProto warp = new TechProto();
            // Function 17 appears twice and only the first two functions have values: 5 has 1.0,
            // 17 has 2.0, 9 and the second 17 have none.
            TechProto engine = new TechProto { UnlockFunctions = new[] { 5, 17, 9, 17 }, UnlockValues = new[] { 1.0, 2.0 } };

            Assert.True(TechDefinitionMigration.MoveWarpUnlock(warp, engine, 17, 1.0));
            Assert.Equal(new[] { 5, 9 }, engine.UnlockFunctions);
            // Both 17s go, and function 9, which had no value, gets 0.0.
            Assert.Equal(new[] { 1.0, 0.0 }, engine.UnlockValues);
            Assert.Equal(new[] { 17 }, warp.UnlockFunctions);
            Assert.Equal(new[] { 1.0 }, warp.UnlockValues);
            // A second move changes nothing and returns false.
            Assert.False(TechDefinitionMigration.MoveWarpUnlock(warp, engine, 17, 1.0));
        }

        [Fact]
        public void MoveOnlyUpdatesTheValueOfAnIdAlreadyPresent()
        {
            TechProto warp = new TechProto { UnlockFunctions = new[] { 17, 3 }, UnlockValues = new[] { 0.5 } };

            Assert.True(TechDefinitionMigration.MoveWarpUnlock(warp, new TechProto(), 17, 1.0));
            Assert.Equal(new[] { 17, 3 }, warp.UnlockFunctions);
            // 17 stays in place rather than being added again, and its 0.5 becomes 1.0. Function
            // 3, which had no value, gets 0.0, and the call still returns true.
            Assert.Equal(new[] { 1.0, 0.0 }, warp.UnlockValues);
        }

        [Fact]
        public void MoveThrowsOnANullTech()
        {
            Assert.Throws<ArgumentNullException>(() => TechDefinitionMigration.MoveWarpUnlock(null, new TechProto(), 17, 1.0));
            Assert.Throws<ArgumentNullException>(() => TechDefinitionMigration.MoveWarpUnlock(new TechProto(), null, 17, 1.0));
        }
    }
}
