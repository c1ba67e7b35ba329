/*
 * Replaces the rank update after a round, so the game's method never runs. Only ranked rounds with
 * a stored score reach EndRankedMatch. The result is +1 for a win, -1 for a loss and 0 when no
 * team won. The rank is the monster's, or the average of all survivors' ranks.
 */
using HarmonyLib;
using UnityEngine;

namespace Competitive.Patches {
    public static class WhiteNoiseGameData {
        [HarmonyPatch(typeof(global::Logic.Mode.WhiteNoiseGameData), "UpdateRank")]
        public static bool UpdateRank(object[] __args, Scoring ___lastRoundScore) {
            // The arguments are read in order: team, hd, challenges match, community challenges
            // match.
            var team = (Teams)__args[0];
            var hd = (bool)__args[1];
            var inChallengesMatch = (bool)__args[2];
            var inCommunityChallengesMatch = (bool)__args[3];
            if (___lastRoundScore == null) return false;
            if (___lastRoundScore.GameMode != GameModes.RANKED) return false;
            var result = 0f;
            if (___lastRoundScore.WinnerTeam != null) {
                var winnerTeam = ___lastRoundScore.WinnerTeam.Value;
                result = winnerTeam != team ? -1 : 1;
            }
            var rank = 0f;
            if (team == Teams.MONSTER) {
                rank = ___lastRoundScore.Monster.Rank;
            }
            else {
                foreach (var survivor in ___lastRoundScore.Survivors) {
                    rank += survivor.Rank;
                }
                // Averages every survivor entry. Mathf.RoundToInt rounds halves to the even
                // integer, so ranks 2 and 3 give 2.5, which becomes 2.
                rank /= ___lastRoundScore.Survivors.Count;
            }
            global::PlayerProgressManager.Instance.EndRankedMatch(team, Mathf.RoundToInt(rank), result, hd, inChallengesMatch, inCommunityChallengesMatch);
            return false;
        }
    }
}
