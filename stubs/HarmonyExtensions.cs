// Stand-in for HarmonyX's Harmony.UnpatchSelf, which Lib.Harmony lacks: it removes only the patches
// registered under this instance's id.
namespace HarmonyLib
{
    public static class HarmonyExtensions
    {
        public static void UnpatchSelf(this Harmony harmony)
        {
            harmony.UnpatchAll(harmony.Id);
        }
    }
}
