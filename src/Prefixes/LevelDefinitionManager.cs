/*
 * In competitive mode, the RandomLevel getter logs a message and returns null instead of a level,
 * and the game's getter is skipped.
 */
using HarmonyLib;

namespace Competitive.Prefixes
{
    public static class LevelDefinitionManager
    {
        public static bool get_RandomLevel(ref global::LevelDefinition __result)
        {
            if (!Localizer.Competitive)
            {
                return true;
            }

            Plugin.Instance.LoggerInstance.LogMessage("Patched!");

            __result = null;

            return false;
        }

        public static void Harmonize(Harmony Patcher)
        {
            // The property's getter method is what gets patched, because Harmony patches
            // properties through their accessor methods.
            Patcher.Patch(
                typeof(global::LevelDefinitionManager).GetProperty("RandomLevel").GetGetMethod(),
                prefix: new HarmonyMethod(typeof(LevelDefinitionManager).GetMethod(nameof(get_RandomLevel))),
                finalizer: new HarmonyMethod(typeof(Plugin).GetMethod(nameof(Plugin.Finalizer)))
            );
        }
    }
}
