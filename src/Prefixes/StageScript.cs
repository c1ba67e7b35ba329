/*
 * Replaces the stage's private goal-clearing step while the competitive localization is active.
 * Each clear resets every survivor's compass cooldown and adds one to the cleared count. It
 * teleports the monster if it is within 10 units of the goal, raises OnClearGoal and turns off the
 * autobalance boost. Once ClearedGoals reaches 8, the stage ends in classic modes and the finale
 * begins otherwise.
 */
using HarmonyLib;
using System;
using UnityEngine;

namespace Competitive.Prefixes
{
    public static class StageScript
    {
        public static bool ClearGoal(ref int ___clearedGoalsCount, Action<SurvivorController, GoalInstance, bool> ___OnClearGoal, object[] __args, global::StageScript __instance)
        {
            if (!Localizer.Competitive)
            {
                return true;
            }

            SurvivorController survivorController = (SurvivorController)__args[0];
            GoalInstance goal = (GoalInstance)__args[1];

            for (int i = 0; i < global::StageScript.Instance.Survivors.Count; i++)
            {
                global::StageScript.Instance.Survivors[i].Data.CompassCooldown.Reset();
            }

            ___clearedGoalsCount = ___clearedGoalsCount + 1;
            bool monsterCloseToGoal = false;

            // The monster is teleported only when it is within 10 units of the goal, and the flag
            // tells OnClearGoal listeners that this happened.
            if (__instance.Monster != null && Vector3.Distance(goal.transform.position, __instance.Monster.transform.position) <= 10f)
            {
                monsterCloseToGoal = true;
                __instance.Monster.ForceTeleport(global::MonsterData.TeleportReason.Stuck);
            }

            // The event is raised after the teleport, so handlers receive monsterCloseToGoal
            // already decided.
            if (___OnClearGoal != null)
            {
                ___OnClearGoal(survivorController, goal, monsterCloseToGoal);
            }

            foreach (SurvivorController survivor in __instance.Survivors)
            {
                // Null entries in Survivors are skipped.
                survivor?.Data.SetAutoBalanceBoost(false);
            }

            // For example, when ClearedGoals reaches 8, a classic stage ends with EscapedMonster;
            // otherwise the finale begins with the survivor who cleared the goal.
            if (__instance.ClearedGoals >= 8)
            {
                if (GameModesHelper.IsClassic(__instance.GameMode))
                {
                    __instance.EndStage(global::StageScript.EndStageReasons.EscapedMonster);
                }
                else
                {
                    __instance.BeginFinale(survivorController);
                }
            }

            // Returning false skips the original, so none of its own clearing logic runs in
            // competitive mode.
            return false;
        }
        public static void Harmonize(Harmony Patcher)
        {
            Patcher.Patch(
                original: typeof(global::StageScript).GetMethod("ClearGoal", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance),
                prefix: new HarmonyMethod(typeof(StageScript).GetMethod(nameof(ClearGoal))),
                finalizer: new HarmonyMethod(typeof(Plugin).GetMethod(nameof(Plugin.Finalizer)))
            );
        }
    }
}
