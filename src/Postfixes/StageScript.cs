/*
 * Resets per-match state when a game starts, and in competitive play counts the goals cleared by
 * the local living survivor. StartGame rebuilds Plugin.Instance.Catches with one zero per
 * survivor, in Survivors order, which the catch prefix relies on for its indexing. StartGame also
 * decides whether the match counts for ranking.
 */
using HarmonyLib;
using UnityEngine;

namespace Competitive.Postfixes
{
    public static class StageScript
    {
        public static void ClearGoal()
        {
            if (!Localizer.Competitive) { return; }

            // Registered as a prefix, so the count goes up before the original ClearGoal runs. A
            // dead survivor or a monster as local character adds nothing.
            if (global::StageScript.Instance.LocalCharacter is SurvivorController survivor && survivor.Data.IsAlive) { Plugin.Instance.Cleared++; }
        }

        public static void Harmonize(Harmony Patcher)
        {
            Patcher.Patch(typeof(global::StageScript).GetMethod("ClearGoal", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance), prefix: new HarmonyMethod(typeof(StageScript).GetMethod("ClearGoal")), finalizer: new HarmonyMethod(typeof(Plugin).GetMethod("Finalizer")));
            Patcher.Patch(typeof(global::StageScript).GetMethod("StartGame"), prefix: new HarmonyMethod(typeof(StageScript).GetMethod("StartGame")), finalizer: new HarmonyMethod(typeof(Plugin).GetMethod("Finalizer")));
        }

        public static void StartGame(global::StageScript __instance)
        {
            AI.Reset();
            Plugin.Instance.Cleared = 0;
            Plugin.Instance.Catches.Clear();
            // Ranking starts on and is turned off by a bot monster, a single starting survivor, or
            // fewer than two human survivors. For example, one human survivor with three bot
            // survivors is unranked.
            Plugin.Instance.Ranking = true;

            if (__instance.Monster.IsBot) { Plugin.Instance.Ranking = false; }
            if (__instance.InitialSurvivorCount == 1) { Plugin.Instance.Ranking = false; }

            int humans = 0;
            foreach (SurvivorController survivor in __instance.Survivors)
            {
                Plugin.Instance.Catches.Add(0);

                humans += !survivor.IsBot ? 1 : 0;

                if (Localizer.Competitive) { survivor.Data.CompassCooldown.Reset(); }
            }

            if (humans < 2) { Plugin.Instance.Ranking = false; }
        }
    }
}
