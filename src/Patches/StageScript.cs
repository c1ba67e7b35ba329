/*
 * Tracks the state that ranked matches depend on across one game. At game start it resets counters
 * and decides validity. Goal clearing records the last goal's position and clearer, used by the
 * flare-gun patch, and counts goals the local living survivor saw cleared. Each update keeps
 * validity checked and changes what a monster player sees.
 */
using HarmonyLib;
using Logic.Items;
using System;
using System.Collections.Generic;

namespace Competitive.Patches
{
    public static class StageScript
    {
        public static void ClearGoalPrefix(object[] __args)
        {
            // Runs before a goal clears: __args[0] is the survivor and __args[1] the goal
            // instance.
            Global.LastGoalPosition = ((GoalInstance)__args[1]).transform.position;
            Global.LastSurvivor = ((global::SurvivorController)__args[0]).Data;
        }

        public static void ClearGoalPostfix(object[] __args)
        {
            if (!Localizer.Competitive) return;
            // Only counted in ranked mode, and only while the local player is a living survivor.
            if (global::StageScript.Instance.LocalCharacter is global::SurvivorController survivor && survivor.Data.IsAlive)
            {
                Global.ClearedGoals++;
            }
        }

        /// <summary>
        /// Resets per-game tracking. The match is marked invalid if the monster is a bot, if there
        /// is a single starting survivor, or if fewer than two survivors are human.
        /// </summary>
        public static void StartGame(global::StageScript __instance)
        {
            Global.ClearedGoals = 0;
            Global.Catches.Clear();
            Investigator.Reset();
            AI.Reset();
            Global.IsInvalid = false;
            if (__instance.Monster.IsBot) Global.IsInvalid = true;
            if (__instance.InitialSurvivorCount == 1) Global.IsInvalid = true;
            int humanCount = 0;
            List<global::SurvivorController> group = new List<global::SurvivorController>();
            // Each survivor gets a zero catch count. Bot survivors are paired into Splits groups,
            // two at a time.
            foreach (global::SurvivorController player in __instance.Survivors)
            {
                Global.Catches.Add(0);
                if (player.IsBot)
                {
                    group.Add(player);
                }
                if (group.Count == 2)
                {
                    Splits.Groups.Add(new Splits.Split(group));
                    group = new List<global::SurvivorController>();
                }
                humanCount += player.IsBot ? 0 : 1;
                player.Data.CompassCooldown.Reset();
            }
            // An odd leftover bot joins the last group, or forms one when it is the only bot.
            if (group.Count > 0 && Splits.Groups.Count == 0) Splits.Groups.Add(new Splits.Split(group));
            else if (group.Count > 0) Splits.Groups[Splits.Groups.Count - 1].Investigators.Add(group[0]);
            if (humanCount < 2) Global.IsInvalid = true;
        }

        public static void Update()
        {
            if (global::StageScript.Instance.GameMode != GameModes.WeekendStory) return;
            if (global::StageScript.Instance.State != global::StageScript.StageState.InGame) return;
            // In WeekendStory, a bot monster with no goals cleared marks the match invalid.
            if (global::StageScript.Instance.Monster != null && global::StageScript.Instance.Monster.IsBot && global::StageScript.Instance.ClearedGoals < 1) Global.IsInvalid = true;
            MonsterController monster = global::StageScript.Instance.LocalCharacter as MonsterController;
            if (monster != null)
            {
                foreach (global::SurvivorController survivor in global::StageScript.Instance.Survivors)
                {
                    if (survivor == null) continue;
                    // For a monster player, ghost survivors' renderers are disabled every frame.
                    if (survivor.Data.IsGhost)
                    {
                        UnityEngine.Renderer[] renderers = survivor.gameObject.GetComponentsInChildren<UnityEngine.Renderer>();
                        foreach (UnityEngine.Renderer renderer in renderers)
                        {
                            renderer.enabled = false;
                        }
                    }
                }
                if (monster.Data.HighlightingDisabled) return;
                foreach (Totem totem in global::StageScript.Instance.Totems)
                {
                    if (totem == null) continue;
                    float distance = UnityEngine.Vector3.Distance(totem.transform.position, monster.transform.position);
                    // Totems 5 or more units away that detect no survivors get a constant magenta
                    // highlight, unless the monster's highlighting is disabled.
                    if (distance >= 5.0f && totem.DetectedSurvivors.Count == 0)
                    {
                        HighlighterHelper highlighter = totem.GetComponentInChildren<HighlighterHelper>();
                        highlighter?.ConstantOn(UnityEngine.Color.magenta, 0.001f);
                    }
                }
            }
        }
    }
}
