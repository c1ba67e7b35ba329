/*
 * While the competitive localization is active, a call to the server's SetLevel with a null level
 * is redirected to its SetRandomLevel. A non-null level, or competitive mode being off, runs the
 * original unchanged.
 */
using HarmonyLib;

namespace Competitive.Prefixes
{
    public static class WhiteNoiseNetworkServerBehaviour
    {
        public static void Harmonize(Harmony Patcher)
        {
            var serverBehaviourType = HarmonyLib.AccessTools.TypeByName("WhiteNoiseNetworkServerBehaviour");
            Patcher.Patch(
                original: serverBehaviourType.GetMethod("SetLevel"),
                prefix: new HarmonyMethod(typeof(WhiteNoiseNetworkServerBehaviour).GetMethod(nameof(SetLevel))),
                finalizer: new HarmonyMethod(typeof(Plugin).GetMethod(nameof(Plugin.Finalizer)))
            );
        }
        public static bool SetLevel(LevelDefinition __0, object __instance)
        {
            if (!Localizer.Competitive)
            {
                return true;
            }

            if (__0 != null)
            {
                return true;
            }

            Plugin.Instance.LoggerInstance.LogMessage("Patched SetLevel!");
            // SetRandomLevel runs on the same server instance, and returning false keeps the
            // original SetLevel from running with a null level.
            Reflections.WhiteNoiseNetworkServerBehaviour.SetRandomLevel.Invoke(__instance, new object[0]);

            return false;
        }
    }
}
