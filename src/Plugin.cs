/*
 * Moves the logistics vessel warp-drive unlock (function LogisticsVesselWarpDriveFunctionId) from
 * the LogisticsCarrierEngine4 tech to the Graviton Refraction tech, and brings loaded saves in
 * line with that move. Awake applies the two Harmony postfixes at the bottom. After the game's
 * preload work ends, ApplyTechDefinitionMigration rewrites the tech protos through
 * TechDefinitionMigration, and a static flag stops it running again once it has finished. After
 * each GameData.Import, ApplyLoadedSaveCompatibility turns on the warp-drive flag and raises
 * station warper capacity when the save already has Graviton Refraction. Both catch and log
 * exceptions instead of letting them reach the game's loading code.
 */
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;
using System;
using UnityEngine;

namespace EarlyWarp
{
    [BepInPlugin(PluginGuid, PluginName, PluginVersion)]
    public sealed class EarlyWarpPlugin : BaseUnityPlugin
    {
        public const string PluginGuid = "lanvetia.dsp.earlywarp";
        public const string PluginName = "Early Warp";
        public const string PluginVersion = "1.0.0";

        private const int GravitonRefractionTechId = 1704;
        private const int LogisticsCarrierEngine4TechId = 3404;
        private const int LogisticsVesselWarpDriveFunctionId = 17;
        private const double LogisticsVesselWarpDriveFunctionValue = 1.0;
        /// <summary>
        /// Warper capacity that qualifying stations are raised to; stations already at or above it
        /// are left alone.
        /// </summary>
        private const int MaxWarperCount = 50;

        private static ManualLogSource _logger;
        /// <summary>
        /// Set only after a migration pass completes; early returns for missing protos and caught
        /// exceptions leave it false, so a later call tries again.
        /// </summary>
        private static bool _techDefinitionsMigrated;

        private Harmony _harmony;

        private void Awake()
        {
            _logger = Logger;
            _harmony = new Harmony(PluginGuid);

            try
            {
                // PatchAll registers every [HarmonyPatch] class in this assembly; if it throws,
                // the error is logged and the plugin stays loaded but unpatched.
                _harmony.PatchAll();
                _logger.LogInfo(
                    PluginName + " " + PluginVersion
                    + " loaded; warp slot migration target: "
                    + GravitonRefractionTechId + " <- function "
                    + LogisticsVesselWarpDriveFunctionId + " from "
                    + LogisticsCarrierEngine4TechId + ".");
            }
            catch (Exception exception)
            {
                _logger.LogError("Failed to apply Harmony patches: " + exception);
            }
        }

        private void OnDestroy()
        {
            if (_harmony != null)
            {
                // UnpatchSelf removes only the patches registered under this plugin's Harmony id.
                _harmony.UnpatchSelf();
                _harmony = null;
            }
        }

        /// <summary>
        /// Called from the VFPreload postfix; it edits the shared tech proto set in place, so it
        /// must run after LDB.techs has been loaded.
        /// </summary>
        internal static void ApplyTechDefinitionMigration()
        {
            if (_techDefinitionsMigrated)
            {
                return;
            }

            try
            {
                if (LDB.techs == null)
                {
                    _logger.LogError("TechProtoSet is unavailable; tech migration was not applied.");
                    return;
                }

                TechProto warpTech = LDB.techs.Select(GravitonRefractionTechId);
                TechProto engineTech = LDB.techs.Select(LogisticsCarrierEngine4TechId);
                if (warpTech == null || engineTech == null)
                {
                    _logger.LogError(
                        "Could not find required tech protos: "
                        + GravitonRefractionTechId + "=" + (warpTech != null) + ", "
                        + LogisticsCarrierEngine4TechId + "=" + (engineTech != null) + ".");
                    return;
                }

                // The descriptions are taken before the move so that the final log line can show
                // each tech's unlock functions before and after.
                string beforeEngine = TechDefinitionMigration.DescribeFunctions(engineTech);
                string beforeWarp = TechDefinitionMigration.DescribeFunctions(warpTech);
                bool changed = TechDefinitionMigration.MoveWarpUnlock(
                    warpTech,
                    engineTech,
                    LogisticsVesselWarpDriveFunctionId,
                    LogisticsVesselWarpDriveFunctionValue);

                // The signature is recomputed from the edited proto set only when arrays actually
                // changed; a repeat run that finds nothing to move leaves it untouched.
                if (changed)
                {
                    LDB.techs.Signature = ProtoSignature_0_10_30_3100.CalculateSignature(LDB.techs);
                }

                // Set even when changed is false, because the protos already match the target
                // layout.
                _techDefinitionsMigrated = true;
                _logger.LogInfo(
                    "Tech migration complete; changed=" + changed
                    + "; warp=" + beforeWarp + " -> "
                    + TechDefinitionMigration.DescribeFunctions(warpTech)
                    + "; engine4=" + beforeEngine + " -> "
                    + TechDefinitionMigration.DescribeFunctions(engineTech) + ".");
            }
            catch (Exception exception)
            {
                _logger.LogError("Failed to migrate tech definitions: " + exception);
            }
        }

        /// <summary>
        /// Runs after every save import; it does nothing unless the loaded history has Graviton
        /// Refraction unlocked, and otherwise only ever turns the warp flag on and raises
        /// capacities, never the reverse.
        /// </summary>
        internal static void ApplyLoadedSaveCompatibility(GameData gameData)
        {
            try
            {
                if (gameData == null || gameData.history == null)
                {
                    return;
                }

                if (!gameData.history.TechUnlocked(GravitonRefractionTechId))
                {
                    return;
                }

                bool changed = false;
                if (!gameData.history.logisticShipWarpDrive)
                {
                    gameData.history.logisticShipWarpDrive = true;
                    changed = true;
                }

                // Station slots are checked even when the flag was already true, so a save with
                // the flag set but low warper capacities is still repaired.
                int repairedStations = EnsureExistingStationWarperSlots(gameData.galacticTransport);
                if (changed || repairedStations > 0)
                {
                    _logger.LogInfo(
                        "Loaded save compatibility applied for tech " + GravitonRefractionTechId
                        + "; warp drive restored=" + changed
                        + "; station slots repaired=" + repairedStations + ".");
                }
            }
            catch (Exception exception)
            {
                _logger.LogError("Failed to restore warp state for a loaded save: " + exception);
            }
        }

        /// <summary>
        /// Returns how many stations had warperMaxCount raised to MaxWarperCount.
        /// </summary>
        private static int EnsureExistingStationWarperSlots(GalacticTransport transport)
        {
            if (transport == null || transport.stationPool == null)
            {
                return 0;
            }

            int changed = 0;
            // The scan stops at whichever is smaller, stationCursor or the pool length, so it
            // never indexes past the array; for example, a cursor of 5 with a pool of length 4
            // checks gids 1 to 3.
            int activeStationRange = Math.Min(transport.stationCursor, transport.stationPool.Length);
            // Starts at 1, so pool slot 0 is never examined.
            for (int gid = 1; gid < activeStationRange; gid++)
            {
                StationComponent station = transport.stationPool[gid];
                // An entry whose gid does not equal its slot, a non-stellar station, a collector,
                // or one already at the cap is skipped.
                if (station == null
                    || station.gid != gid
                    || !station.isStellar
                    || station.isCollector
                    || station.isVeinCollector
                    || station.warperMaxCount >= MaxWarperCount)
                {
                    continue;
                }

                station.warperMaxCount = MaxWarperCount;
                changed++;
            }

            return changed;
        }
    }

    [HarmonyPatch(typeof(VFPreload), nameof(VFPreload.InvokeOnLoadWorkEnded))]
    internal static class VFPreloadPatch
    {
        /// <summary>
        /// Priority.Last puts this postfix after other postfixes on the same method, so the
        /// migration sees tech protos as other patches left them.
        /// </summary>
        [HarmonyPostfix]
        [HarmonyPriority(Priority.Last)]
        private static void Postfix()
        {
            EarlyWarpPlugin.ApplyTechDefinitionMigration();
        }
    }

    /// <summary>
    /// Runs after a save's data has been imported, so history and galacticTransport are populated
    /// before the compatibility check.
    /// </summary>
    [HarmonyPatch(typeof(GameData), nameof(GameData.Import))]
    internal static class GameDataImportPatch
    {
        [HarmonyPostfix]
        [HarmonyPriority(Priority.Last)]
        private static void Postfix(GameData __instance)
        {
            EarlyWarpPlugin.ApplyLoadedSaveCompatibility(__instance);
        }
    }
}
