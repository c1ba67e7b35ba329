/*
 * Replaces rank, match and experience bookkeeping in the progress manager. Rank changes come from
 * Emblems.Calculate on the last round's score and are written through the encrypted integer
 * setter. Starting a ranked match only resets the variation and counts the match. Experience
 * levelling stops at level 1000.
 */
using System;
using System.Reflection;
using HarmonyLib;
using Milkstone.Core;
using MelonLoader;
using UnityEngine;
using Milkstone;

namespace Competitive
{
	public static partial class Patches
	{
		public static class PlayerProgressManagerPatch
		{
			public static bool UpdateRank
			(
				object[] __args,
				ref int __result,
				ref int ___lastMonsterRankVariation,
				ref object ___monsterRank,
				ref int ___lastSurvivorRankVariation,
				ref object ___survivorRank
			)
			{
				try
				{
					// Only the first two arguments are used: the rank to start from and the team
					// played.
					var rank = (int)__args[0];
					var team = (Teams)__args[1];
					var matches = (int)__args[2];
					var multiplier = (float)__args[3];

					var gameDataType = AccessTools.TypeByName("Logic.Mode.WhiteNoiseGameData");
					// The current game is fetched through the same out-argument pattern as
					// elsewhere. Its last round score feeds the rank calculation.
					var tryGetCurrentGame = typeof(Milkstone.GameUtils.Mode.GameManager).GetMethod("TryGetCurrentGame").MakeGenericMethod(gameDataType);
					var encryptedIntType = AccessTools.TypeByName("Logic.EncryptedInt");
					var setValue = encryptedIntType.GetProperty("Value").GetSetMethod();
					var found = new object[] { null };
					tryGetCurrentGame.Invoke(null, found);
					var game = found[0];
					var lastRoundScoreProp = gameDataType.GetProperty("LastRoundScore").GetGetMethod();
					var score = (Scoring)lastRoundScoreProp.Invoke(game, null);

					if (team == Teams.Survivors)
					{
						// Invalid matches leave both the rank and the last variation unchanged.
						if (!Global.IsInvalid)
						{
							int diff = Emblems.Calculate(score);

							___lastSurvivorRankVariation = diff;

							// The new rank is the given rank plus the difference. For example,
							// 1500 with a difference of 25 becomes 1525.
							setValue.Invoke(___survivorRank, new object[] { rank + diff });
						}
					}
					else
					{
						if (!Global.IsInvalid)
						{
							int diff = Emblems.Calculate(score);

							___lastMonsterRankVariation = diff;

							setValue.Invoke(___monsterRank, new object[] { rank + diff });
						}
					}

					// The result is always 0 in the success path.
					__result = 0;
				}
				catch (Exception err)
				{
					Melon<Competitive>.Logger.Error(err);
					// Errors are logged and the original is still skipped, so a failed update
					// changes nothing.
					return false;
				}

				return false;
			}

			public static bool StartRankedMatch
			(
				object[] __args,
				PlayerProgressManager __instance,
				ref int ___matchRankVariation,
				object ___monsterMatches,
				object ___survivorMatches
			)
			{
				var team = (Teams)__args[0];
				var addMatchPlayed = typeof(PlayerProgressManager).GetMethod("AddMatchPlayed", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);

				___matchRankVariation = 0;

				// The private AddMatchPlayed receives the match counter for the team that was
				// played.
				addMatchPlayed.Invoke(__instance, new object[] { team == Teams.Creature ? ___monsterMatches : ___survivorMatches });

				return false;
			}

			/// <summary>
			/// Adds experience, moving leftover progress into new levels while the threshold is
			/// met. For example, level 5 with 80 progress, 50 gained and 100 needed ends at level 6
			/// with 30.
			/// </summary>
			public static bool IncExperience
			(
				object[] __args,
				ref bool __result,
				ref int ___level,
				ref int ___levelProgress,
				ref int ___previousLevel,
				ref int ___previousLevelProgress
			)
			{
				var score = (int)__args[0];

				___previousLevelProgress = ___levelProgress;
				___previousLevel = ___level;
				___levelProgress = ___levelProgress + score;

				bool leveledUp = false;
				// Levelling stops at 1000, so extra progress builds up at the cap.
				while (___level < 1000 && ___levelProgress >= GameGlobals.GetExperienceToNextLevel(___level))
				{
					___levelProgress = ___levelProgress - GameGlobals.GetExperienceToNextLevel(___level);
					___level = ___level + 1;
					leveledUp = true;
				}

				__result = leveledUp;

				return false;
			}
		}
	}
}
