/*
 * Harmony prefix on the server's CmdSetLevel that returns true, so the original always runs.
 */
using HarmonyLib;

namespace Competitive.Patches {
    public static class WhiteNoiseNetworkServerBehaviour {
        [HarmonyPatch(typeof(global::WhiteNoiseNetworkServerBehaviour), "CmdSetLevel")]
        [HarmonyPrefix]
        public static bool SetLevel() {
            if (Localizer.Competitive) return true;
            return true;
        }
    }
}
