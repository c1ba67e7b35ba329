using System;
using HarmonyLib;
using MelonLoader;
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using Milkstone.Core;

namespace Competitive
{
	public static partial class Patches
	{
		/// <summary>
		/// Adapts the end game results screen to switch to the ranked results.
		/// </summary>
		public static class EndGameProgressPatch
		{
			/// <summary>
			/// After a game, goes to ranked results for online competitive, to the lobby for other
			/// online modes, or clears the game and returns to the main menu offline.
			/// </summary>
			public static bool Continue()
			{
				int x = 1;
				var gameDataType = AccessTools.TypeByName("Logic.Mode.WhiteNoisePersistentGameData");
				var m = typeof(Milkstone.GameUtils.Mode.GameManager).GetMethod("TryGetPersistentData").MakeGenericMethod(gameDataType);
				var p = gameDataType.GetProperty("IsOnline").GetGetMethod();
				var p2 = gameDataType.GetProperty("GameMode").GetGetMethod();
				var parameters = new object[] { null };
				bool found = (bool)m.Invoke(null, parameters);
				var persistent = parameters[0];

				// If no persistent data is found, nothing happens and the screen stays put.
				if (found)
				{
					if ((bool)p.Invoke(persistent, null))
					{
						if ((GameModes)p2.Invoke(persistent, null) == GameModes.Competitive)
						{
							((IDisposable)Milkstone.GameUtils.Mode.GameManager.CurrentGame).Dispose();
							PanelManager.Instance.Switch("UI/Menu/RankedResult", true, true);
						} else
						{
							((IDisposable)Milkstone.GameUtils.Mode.GameManager.CurrentGame).Dispose();
							PanelManager.Instance.Switch("UI/Menu/MatchLobby", true, true);
						}
					} else
					{
						Milkstone.GameUtils.Mode.GameManager.Clear();

						PanelManager.Instance.Switch("UI/Menu/MainMenu", true, true);
					}
				}

				return false;
			}

			/// <summary>
			/// Rebuilds the end-game XP screen through reflection. Level 1000 is treated as the
			/// cap, with progress shown as 0.
			/// </summary>
			public static bool Start(EndGameProgress __instance, ref bool ___finishedEvents)
			{
				var gameDataType = AccessTools.TypeByName("Logic.Mode.WhiteNoiseGameData");
				var lastRoundScoreProp = gameDataType.GetProperty("LastRoundScore").GetGetMethod();
				var getEventString = typeof(EndGameProgress).GetMethod("getEventString", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
				var updateEvents = typeof(EndGameProgress).GetMethod("updateEvents", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
				var updateLevel = typeof(EndGameProgress).GetMethod("updateLevel", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
				var m = typeof(Milkstone.GameUtils.Mode.GameManager).GetMethod("TryGetCurrentGame").MakeGenericMethod(gameDataType);

				// EventsLabel is null-checked here but not at the later assignment, so it must not
				// be null.
				if (__instance.EventsLabel != null) __instance.EventsLabel.text = string.Empty;
				List<string> stringsEvents = new List<string>();
				var found = new object[] { null };
				m.Invoke(null, found);
				var game = found[0];

				Scoring.EntityScore lastScore = null;

				if (game != null)
				{
					lastScore = ((Scoring)lastRoundScoreProp.Invoke(game, null)).GetLocalFullScore();
				}

				int currentProgress = PlayerProgressManager.Instance.LevelProgress;
				int previousProgress = PlayerProgressManager.Instance.PreviousLevelProgress;

				// At level 1000 or above, the progress bar is shown as empty.
				if (PlayerProgressManager.Instance.PlayerLevel >= 1000) currentProgress = 0;
				if (PlayerProgressManager.Instance.PreviousPlayerLevel >= 1000) previousProgress = 0;

				__instance.EventsLabel.text = string.Empty;

				if (lastScore != null && game != null)
				{
					var score = (Scoring)lastRoundScoreProp.Invoke(game, null);

					__instance.StartCoroutine((IEnumerator)updateLevel.Invoke(__instance, new object[]
						{
							PlayerProgressManager.Instance.PreviousPlayerLevel,
							previousProgress,
							PlayerProgressManager.Instance.PlayerLevel,
							currentProgress
						}));

					if (lastScore is Scoring.SurvivorScore survivorScore)
					{
						if (score.WinnerTeam == Teams.Survivors)
						{
							stringsEvents.Add((string)getEventString.Invoke(__instance, new object[] { "ScoreVictory", 750 }));

							// The no-lightstick and no-compass bonuses are not awarded in classic
							// modes.
							if (!GameModesHelper.IsClassic(score.GameMode))
							{
								if (survivorScore.LightsticksThrown == 0) stringsEvents.Add((string)getEventString.Invoke(__instance, new object[] { "ScoreNoLightsticks", 500 }));
								if (survivorScore.CompassActivations == 0) stringsEvents.Add((string)getEventString.Invoke(__instance, new object[] { "ScoreNoCompass", 1000 }));
							}
							if (survivorScore.Shouts == 0) stringsEvents.Add((string)getEventString.Invoke(__instance, new object[] { "ScoreNoShouts", 200 }));
							if (survivorScore.Survived) stringsEvents.Add((string)getEventString.Invoke(__instance, new object[] { "ScoreSurvived", 250 }));
							if (score.EveryoneSurvived) stringsEvents.Add((string)getEventString.Invoke(__instance, new object[] { "ScoreSurvivedTeam", 500 }));
						}

						// Only nonzero score categories become event lines.
						int num1 = survivorScore.PickedTapesScore + survivorScore.SpecialGoalsScore;
						if (num1 > 0) stringsEvents.Add((string)getEventString.Invoke(__instance, new object[] { "ScoreYourClues", num1 }));
						int num2 = survivorScore.GetTeamPickedTapesScore(score) + survivorScore.GetTeamSpecialGoalsScore(score);
						if (num2 > 0) stringsEvents.Add((string)getEventString.Invoke(__instance, new object[] { "ScoreOtherClues", num2 }));
						int num3 = survivorScore.BrokenSigilsScore;
						if (num3 > 0) stringsEvents.Add((string)getEventString.Invoke(__instance, new object[] { "ScoreYourSigils", num3 }));
						int num4 = survivorScore.GetTeamBrokenSigilsScore(score);
						if (num4 > 0) stringsEvents.Add((string)getEventString.Invoke(__instance, new object[] { "ScoreOtherSigils", num4 }));
						int num5 = survivorScore.PickedBatteriesScore;
						if (num5 > 0) stringsEvents.Add((string)getEventString.Invoke(__instance, new object[] { "ScoreYourBatteries", num5 }));
						int num6 = survivorScore.UsedConsumiblesScore;
						if (num6 > 0) stringsEvents.Add((string)getEventString.Invoke(__instance, new object[] { "ScoreYourItems", num6 }));
						int num7 = survivorScore.MonsterFlashesScore;
						if (num7 > 0) stringsEvents.Add((string)getEventString.Invoke(__instance, new object[] { "ScoreMonsterStuns", num7 }));
						int num8 = survivorScore.PartnersSavedScore;
						if (num8 > 0) stringsEvents.Add((string)getEventString.Invoke(__instance, new object[] { "ScoreSurvivorsSaved", num8 }));
						int num9 = survivorScore.DisabledTotemScore;
						if (num9 > 0) stringsEvents.Add((string)getEventString.Invoke(__instance, new object[] { "ScoreTotemsDisabled", num9 }));
					}
					else if (lastScore is Scoring.MonsterScore monsterScore)
					{
						if (score.WinnerTeam == Teams.Creature) stringsEvents.Add((string)getEventString.Invoke(__instance, new object[] { "ScoreVictory", 750 }));
						int num1 = monsterScore.TotemsScore;
						if (num1 > 0) stringsEvents.Add((string)getEventString.Invoke(__instance, new object[] { "ScoreTotems", num1 }));
						num1 = monsterScore.SurvivorsKilledScore;
						if (num1 > 0) stringsEvents.Add((string)getEventString.Invoke(__instance, new object[] { "ScoreSurvivorsKilled", num1 }));
						// The first-attempt kill bonus only appears in classic modes.
						if (GameModesHelper.IsClassic(score.GameMode))
						{
							num1 = monsterScore.SurvivorsKilledFirstAttemptScore;
							if (num1 > 0) stringsEvents.Add((string)getEventString.Invoke(__instance, new object[] { "ScoreSurvivorsKilledFirstAttempt", num1 }));
						}
						num1 = monsterScore.SurvivorsCaughtScore;
						if (num1 > 0) stringsEvents.Add((string)getEventString.Invoke(__instance, new object[] { "ScoreSurvivorsCaught", num1 }));
						num1 = monsterScore.SurvivorsCrazedScore;
						if (num1 > 0) stringsEvents.Add((string)getEventString.Invoke(__instance, new object[] { "ScoreSurvivorsCrazed", num1 }));
						num1 = monsterScore.TrapsSetOffScore;
						if (num1 > 0) stringsEvents.Add((string)getEventString.Invoke(__instance, new object[] { "ScoreTrapsSetOff", num1 }));
					}

					if (stringsEvents.Count > 0)
					{
						__instance.StartCoroutine((IEnumerator)updateEvents.Invoke(__instance, new object[] { stringsEvents }));
					}
					else
					{
						// The field is passed by ref, so this marks the instance's events finished.
						___finishedEvents = true;
					}
				}
				else
				{
					___finishedEvents = true;
					__instance.StartCoroutine((IEnumerator)updateLevel.Invoke(__instance, new object[]
						{
							PlayerProgressManager.Instance.PlayerLevel,
							currentProgress,
							PlayerProgressManager.Instance.PlayerLevel,
							currentProgress
						}));
				}

				return false;
			}
		}
	}
}
