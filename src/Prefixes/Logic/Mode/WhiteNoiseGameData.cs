/*
 * Takes over the rank update that follows a match and passes the outcome and a rank figure to the
 * progress manager. It also hooks StageScript.StartGame with the per-match reset from
 * Postfixes.StageScript. The UpdateRank prefix returns false on every path, so the game's own
 * version never runs, whatever the mode.
 */
using HarmonyLib;
using UnityEngine;

namespace Competitive.Prefixes.Logic.Mode
{
    public static class WhiteNoiseGameData
    {
        public static void Harmonize(Harmony Patcher)
        {
            Patcher.Patch(typeof(global::StageScript).GetMethod("StartGame"), prefix: new HarmonyMethod(typeof(Postfixes.StageScript).GetMethod("StartGame")), finalizer: new HarmonyMethod(typeof(Plugin).GetMethod("Finalizer")));
            Patcher.Patch(AccessTools.TypeByName("Logic.Mode.WhiteNoiseGameData").GetMethod("UpdateRank", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance), prefix: new HarmonyMethod(typeof(WhiteNoiseGameData).GetMethod("UpdateRank")), finalizer: new HarmonyMethod(typeof(Plugin).GetMethod("Finalizer")));
        }

        public static bool UpdateRank(object[] __args, Scoring ___lastRoundScore)
        {
            // Arguments are read by position from __args: the team comes first, then three flags
            // that are passed on unchanged, in the same order.
            Teams team = (Teams)__args[0];
            bool firstFlag = (bool)__args[1];
            bool secondFlag = (bool)__args[2];
            bool thirdFlag = (bool)__args[3];
            if (___lastRoundScore == null)
            {
                // With no score recorded, or in any mode other than WhiteNoise2, no rank update
                // happens at all.
                return false;
            }
            if (___lastRoundScore.GameMode != GameModes.WhiteNoise2)
            {
                return false;
            }
            float result = 0f;
            if (___lastRoundScore.WinnerTeam.HasValue)
            {
                // The result is 1 for the winning team and -1 for the other team, and stays 0 when
                // no winner is set.
                result = ___lastRoundScore.WinnerTeam.Value != team ? -1 : 1;
            }
            float rank = 0f;
            if (team == Teams.Monster)
            {
                rank = ___lastRoundScore.Monster.Rank;
            }
            else
            {
                foreach (Scoring.SurvivorScore survivorScore in ___lastRoundScore.Survivors)
                {
                    rank += survivorScore.Rank;
                }
                // The survivor figure is the mean of all survivor ranks. For example, ranks 1000,
                // 1200, 1100 and 1300 give 4600 / 4 = 1150, which is rounded to an int below.
                rank /= ___lastRoundScore.Survivors.Count;
            }
            global::PlayerProgressManager.Instance.EndRankedMatch(team, Mathf.RoundToInt(rank), result, firstFlag, secondFlag, thirdFlag);

            return false;
        }
    }
}
