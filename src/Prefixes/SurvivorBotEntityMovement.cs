/*
 * Replaces the survivor bot's private path coroutine with AI.Pathfinding for every bot in every
 * mode, because the prefix has no competitive check and always returns false.
 */
using HarmonyLib;
using System.Collections;
using System.Reflection;
using UnityEngine;

namespace Competitive.Prefixes
{
    public static class SurvivorBotEntityMovement
    {
        public static void Harmonize(Harmony Patcher)
        {
            Patcher.Patch(
                original: typeof(global::SurvivorBotEntityMovement).GetMethod("SurvivorPathLogic", BindingFlags.Instance | BindingFlags.NonPublic),
                prefix: new HarmonyMethod(typeof(SurvivorBotEntityMovement).GetMethod(nameof(SurvivorPathLogic))),
                finalizer: new HarmonyMethod(typeof(Plugin).GetMethod(nameof(Plugin.Finalizer)))
            );
        }
        public static bool SurvivorPathLogic(global::SurvivorBotEntityMovement __instance, ref IEnumerator __result)
        {
            // The replacement IEnumerator, built for this bot instance, is returned in place of
            // the original's.
            __result = AI.Pathfinding(__instance);
            return false;
        }
    }
}
