/*
 * Replaces the rank update at the end of a round with a call to EndRankedMatch. It passes a ±1
 * outcome and the opponents' average rank, only for competitive rounds.
 */
using MelonLoader;
using UnityEngine;

namespace Competitive
{
	public static partial class Patches
	{
		public static class WhiteNoiseGameDataPatch
		{
			public static bool UpdateRank
			(
				object[] __args,
				Scoring ___lastRoundScore
			)
			{
				var team = (Teams)__args[0];
				var areClues = (bool)__args[1];
				var areSigils = (bool)__args[2];
				var areBatteries = (bool)__args[3];

				// With no score or a non-competitive round, the original is skipped and no rank
				// update happens.
				if (___lastRoundScore == null) return false;
				if (___lastRoundScore.GameMode != GameModes.Competitive) return false;

				float matchRankVariation = 0f;
				// A win gives 1, a loss −1, and a round with no winner 0.
				if (___lastRoundScore.WinnerTeam != null)
				{
					matchRankVariation = (___lastRoundScore.WinnerTeam.Value != team) ? -1 : 1;
				}

				float avgW = 0f;
				// Survivors are rated against the creature's rank. The creature is rated against
				// the survivors' mean, so ranks 1200, 1300 and 1400 give 1300.
				if (team == Teams.Survivors)
				{
					avgW = ___lastRoundScore.Monster.Rank;
				}
				else
				{
					foreach (Scoring.SurvivorScore scorex in ___lastRoundScore.Survivors)
					{
						avgW += scorex.Rank;
					}
					avgW /= ___lastRoundScore.Survivors.Count;
				}

				// The average is rounded to the nearest integer before it is passed on.
				PlayerProgressManager.Instance.EndRankedMatch(team, Mathf.RoundToInt(avgW), matchRankVariation, areClues, areSigils, areBatteries);

				return false;
			}
		}
	}
}
