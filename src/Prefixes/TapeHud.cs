/*
 * In competitive play, replaces the goal counter on the tape HUD. Before the finale it counts down
 * toward eight cleared goals. During the finale it counts down toward the number of keys the game
 * requires for the starting survivor count. The label text uses survivor or monster wording
 * depending on the local character's side. Every competitive path returns false, so the original
 * updateLabels never runs there.
 */
using HarmonyLib;
using System;

namespace Competitive.Prefixes
{
    public static class TapeHud
    {
        public static void Harmonize(Harmony Patcher) => Patcher.Patch(typeof(global::TapeHud).GetMethod("updateLabels", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance), prefix: new HarmonyMethod(typeof(TapeHud).GetMethod("updateLabels")), finalizer: new HarmonyMethod(typeof(Plugin).GetMethod("Finalizer")));

        public static bool updateLabels(UIWidget ___widget, global::TapeHud __instance)
        {
            if (!Localizer.Competitive) { return true; }

            if (!global::StageScript.Instance.IsFinale)
            {
                int cleared = global::StageScript.Instance.ClearedGoals;
                // Eight goals are fixed here. For example, 5 cleared gives 3 remaining and plural
                // text, and 7 cleared gives 1 remaining and singular text. With 9 cleared the
                // count clamps to 0 and the widget is hidden.
                int required = 8;
                int remaining = Math.Max(0, required - cleared);
                ___widget.gameObject.SetActive(cleared < required);
                // A missing label still skips the original, and the widget visibility set just
                // above stays in effect.
                if (__instance.ValueLabel == null) { return false; }

                __instance.ValueLabel.text = remaining.ToString();
                bool isMonster = global::StageScript.Instance.LocalCharacter.IsMonster;
                if (__instance.TextLabel == null) { return false; }

                if (remaining <= 1) { __instance.TextLabel.text = Localization.Get(isMonster ? "DefendClue" : "FindClue"); }
                else { __instance.TextLabel.text = Localization.Get(isMonster ? "DefendClues" : "FindClues"); }

                return false;
            }
            else
            {
                int openedFinaleKeys = global::StageScript.Instance.OpenedFinaleKeys;
                // The key target comes from the survivor count at the start of the match, not from
                // how many survivors remain.
                int requiredKeys = global::GameGlobals.FinalePickCount(global::StageScript.Instance.InitialSurvivorCount);
                int remainingKeys = Math.Max(0, requiredKeys - openedFinaleKeys);
                ___widget.gameObject.SetActive(openedFinaleKeys < requiredKeys);
                if (__instance.ValueLabel == null) { return false; }

                __instance.ValueLabel.text = remainingKeys.ToString();
                bool isMonster = global::StageScript.Instance.LocalCharacter.IsMonster;
                if (__instance.TextLabel == null) { return false; }

                __instance.TextLabel.text = Localization.Get(isMonster ? "StopRitual" : "PerformRitual");
                return false;
            }
        }
    }
}
