/*
 * Picks the classic-mode ambience track from the number of cleared goals and always skips the
 * game's own updateAmbience. Unlike most other patches here, it has no competitive check.
 */
using HarmonyLib;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Competitive.Prefixes
{
    public static class GameAmbienceClassic
    {
        public static void Harmonize(Harmony Patcher)
        {
            Patcher.Patch(
                typeof(global::GameAmbienceClassic).GetMethod("updateAmbience", Plugin.All),
                prefix: new HarmonyMethod(typeof(GameAmbienceClassic).GetMethod(nameof(updateAmbience))),
                finalizer: new HarmonyMethod(typeof(Plugin).GetMethod(nameof(Plugin.Finalizer)))
            );
        }
        public static bool updateAmbience(global::GameAmbienceClassic __instance)
        {
            // Maps cleared goals to a track index: 0 gives 0, 4 gives 2, 7 gives 3 and 8 gives 4.
            // ClearedGoals must stay within 0 to 8, and AmbienceProgression needs at least five
            // entries.
            int[] trackIndices = new int[9]
            {
                0,
                1,
                2,
                2,
                2,
                3,
                3,
                3,
                4
            };
            JukeboxScript.Instance.Play(__instance.AmbienceProgression[trackIndices[global::StageScript.Instance.ClearedGoals]]);
            return false;
        }
    }
}
