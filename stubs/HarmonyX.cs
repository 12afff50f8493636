// Stand-in for the one HarmonyX member that the game's BepInEx ships and Lib.Harmony lacks, not the
// real thing: the patching itself is the real Lib.Harmony's.
namespace HarmonyLib
{
    public static class HarmonyXExtensions
    {
        /// <summary>
        /// Removes only this instance's patches.
        /// </summary>
        public static void UnpatchSelf(this Harmony harmony) { harmony.UnpatchAll(harmony.Id); }
    }
}
