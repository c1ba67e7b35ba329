/*
 * Replaces the end-of-match screen's Continue action and its Start routine. Continue reads the
 * persistent match data and opens the ranked results panel, the match lobby or the main menu.
 * Start rebuilds the list of scored events from the last round's score and starts the screen's own
 * coroutines to show them. Private members of EndGameProgress and of the game data types are
 * reached by reflection. Both methods return false, so the screen's own versions never run.
 */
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
			/// Chooses the next panel from two flags in the persistent data. Online competitive
			/// matches go to the ranked results panel, other online matches go back to the match
			/// lobby, and offline matches clear the game and return to the main menu.
			/// </summary>
			public static bool Continue()
			{
				// The data type is looked up by name and TryGetPersistentData is closed over it,
				// so the reflected call below can be made without a compile-time reference to that
				// type.
				var gameDataType = AccessTools.TypeByName("Logic.Mode.WhiteNoisePersistentGameData");
				var tryGetPersistentData = typeof(Milkstone.GameUtils.Mode.GameManager).GetMethod("TryGetPersistentData").MakeGenericMethod(gameDataType);
				var isOnlineGetter = gameDataType.GetProperty("IsOnline").GetGetMethod();
				var gameModeGetter = gameDataType.GetProperty("GameMode").GetGetMethod();
				// The one-slot array stands in for the out argument: after Invoke, parameters[0]
				// holds the persistent data, or null when nothing was found.
				var parameters = new object[] { null };
				bool found = (bool)tryGetPersistentData.Invoke(null, parameters);
				var persistent = parameters[0];

				// With no persistent data no panel switch happens, but the method still returns
				// false, so the original Continue is skipped as well.
				if (found)
				{
					if ((bool)isOnlineGetter.Invoke(persistent, null))
					{
						// The current game is disposed in both online branches before the panel
						// switch, so the next panel starts with no live game object.
						if ((GameModes)gameModeGetter.Invoke(persistent, null) == GameModes.Competitive)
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
						// The offline path clears the game manager instead of disposing only the
						// current game.
						Milkstone.GameUtils.Mode.GameManager.Clear();

						PanelManager.Instance.Switch("UI/Menu/MainMenu", true, true);
					}
				}

				return false;
			}

			/// <summary>
			/// Rebuilds the end-of-match event list. Flat bonuses come from win state and unused
			/// tools, and score-derived lines come from the local player's score. Each line is
			/// formatted by the private getEventString and played by the private updateEvents
			/// coroutine, while the private updateLevel coroutine animates the level bar.
			/// </summary>
			public static bool Start(EndGameProgress __instance, ref bool ___finishedEvents)
			{
				var gameDataType = AccessTools.TypeByName("Logic.Mode.WhiteNoiseGameData");
				var lastRoundScoreProp = gameDataType.GetProperty("LastRoundScore").GetGetMethod();
				var getEventString = typeof(EndGameProgress).GetMethod("getEventString", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
				var updateEvents = typeof(EndGameProgress).GetMethod("updateEvents", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
				var updateLevel = typeof(EndGameProgress).GetMethod("updateLevel", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
				var tryGetCurrentGame = typeof(Milkstone.GameUtils.Mode.GameManager).GetMethod("TryGetCurrentGame").MakeGenericMethod(gameDataType);

				if (__instance.EventsLabel != null) __instance.EventsLabel.text = string.Empty;
				List<string> events = new List<string>();
				var arguments = new object[] { null };
				// TryGetCurrentGame fills arguments[0]. That value is null when there is no
				// current game, which sends control to the else branch at the end.
				tryGetCurrentGame.Invoke(null, arguments);
				var game = arguments[0];

				Scoring.EntityScore localScore = null;

				if (game != null)
				{
					localScore = ((Scoring)lastRoundScoreProp.Invoke(game, null)).GetLocalFullScore();
				}

				int currentProgress = PlayerProgressManager.Instance.LevelProgress;
				int previousProgress = PlayerProgressManager.Instance.PreviousLevelProgress;

				// From level 1000 up, the progress value is forced to 0. For example, a player at
				// level 1000 with 350 stored progress is animated with 0.
				if (PlayerProgressManager.Instance.PlayerLevel >= 1000) currentProgress = 0;
				if (PlayerProgressManager.Instance.PreviousPlayerLevel >= 1000) previousProgress = 0;

				__instance.EventsLabel.text = string.Empty;

				if (localScore != null && game != null)
				{
					var lastRoundScore = (Scoring)lastRoundScoreProp.Invoke(game, null);

					// The bar is animated from the previous level and progress to the current
					// ones. The coroutine runs alongside the event list started below.
					__instance.StartCoroutine((IEnumerator)updateLevel.Invoke(__instance, new object[]
						{
							PlayerProgressManager.Instance.PreviousPlayerLevel,
							previousProgress,
							PlayerProgressManager.Instance.PlayerLevel,
							currentProgress
						}));

					// Survivor scores earn a 750-point victory line only when the survivors' team
					// won. For example, a winning survivor who threw no lightsticks and survived
					// in a non-classic mode also gets the 500 and 250 lines.
					if (localScore is Scoring.SurvivorScore survivorScore)
					{
						if (lastRoundScore.WinnerTeam == Teams.Survivors)
						{
							events.Add((string)getEventString.Invoke(__instance, new object[] { "ScoreVictory", 750 }));

							// The lightstick and compass bonuses are only offered outside classic
							// modes. The shout, survival and whole-team bonuses apply in every
							// mode.
							if (!GameModesHelper.IsClassic(lastRoundScore.GameMode))
							{
								if (survivorScore.LightsticksThrown == 0) events.Add((string)getEventString.Invoke(__instance, new object[] { "ScoreNoLightsticks", 500 }));
								if (survivorScore.CompassActivations == 0) events.Add((string)getEventString.Invoke(__instance, new object[] { "ScoreNoCompass", 1000 }));
							}
							if (survivorScore.Shouts == 0) events.Add((string)getEventString.Invoke(__instance, new object[] { "ScoreNoShouts", 200 }));
							if (survivorScore.Survived) events.Add((string)getEventString.Invoke(__instance, new object[] { "ScoreSurvived", 250 }));
							if (lastRoundScore.EveryoneSurvived) events.Add((string)getEventString.Invoke(__instance, new object[] { "ScoreSurvivedTeam", 500 }));
						}

						// Each score line below is added only when its value is above zero. For
						// example, 3 tapes worth 30 plus special goals worth 20 produce one line
						// of 50.
						int yourClues = survivorScore.PickedTapesScore + survivorScore.SpecialGoalsScore;
						if (yourClues > 0) events.Add((string)getEventString.Invoke(__instance, new object[] { "ScoreYourClues", yourClues }));
						// Teammates' clues and sigils are totalled from the round score through
						// the team helpers, separately from the local player's own share.
						int otherClues = survivorScore.GetTeamPickedTapesScore(lastRoundScore) + survivorScore.GetTeamSpecialGoalsScore(lastRoundScore);
						if (otherClues > 0) events.Add((string)getEventString.Invoke(__instance, new object[] { "ScoreOtherClues", otherClues }));
						int yourSigils = survivorScore.BrokenSigilsScore;
						if (yourSigils > 0) events.Add((string)getEventString.Invoke(__instance, new object[] { "ScoreYourSigils", yourSigils }));
						int otherSigils = survivorScore.GetTeamBrokenSigilsScore(lastRoundScore);
						if (otherSigils > 0) events.Add((string)getEventString.Invoke(__instance, new object[] { "ScoreOtherSigils", otherSigils }));
						int batteries = survivorScore.PickedBatteriesScore;
						if (batteries > 0) events.Add((string)getEventString.Invoke(__instance, new object[] { "ScoreYourBatteries", batteries }));
						int items = survivorScore.UsedConsumiblesScore;
						if (items > 0) events.Add((string)getEventString.Invoke(__instance, new object[] { "ScoreYourItems", items }));
						int monsterStuns = survivorScore.MonsterFlashesScore;
						if (monsterStuns > 0) events.Add((string)getEventString.Invoke(__instance, new object[] { "ScoreMonsterStuns", monsterStuns }));
						int survivorsSaved = survivorScore.PartnersSavedScore;
						if (survivorsSaved > 0) events.Add((string)getEventString.Invoke(__instance, new object[] { "ScoreSurvivorsSaved", survivorsSaved }));
						int totemsDisabled = survivorScore.DisabledTotemScore;
						if (totemsDisabled > 0) events.Add((string)getEventString.Invoke(__instance, new object[] { "ScoreTotemsDisabled", totemsDisabled }));
					}
					else if (localScore is Scoring.MonsterScore monsterScore)
					{
						// The creature's victory line uses the same 750 points as the survivors'
						// one, given when the creature's team won.
						if (lastRoundScore.WinnerTeam == Teams.Creature) events.Add((string)getEventString.Invoke(__instance, new object[] { "ScoreVictory", 750 }));
						int points = monsterScore.TotemsScore;
						if (points > 0) events.Add((string)getEventString.Invoke(__instance, new object[] { "ScoreTotems", points }));
						points = monsterScore.SurvivorsKilledScore;
						if (points > 0) events.Add((string)getEventString.Invoke(__instance, new object[] { "ScoreSurvivorsKilled", points }));
						// The first-attempt kill line is only offered in classic modes. All the
						// other creature lines are offered in every mode.
						if (GameModesHelper.IsClassic(lastRoundScore.GameMode))
						{
							points = monsterScore.SurvivorsKilledFirstAttemptScore;
							if (points > 0) events.Add((string)getEventString.Invoke(__instance, new object[] { "ScoreSurvivorsKilledFirstAttempt", points }));
						}
						points = monsterScore.SurvivorsCaughtScore;
						if (points > 0) events.Add((string)getEventString.Invoke(__instance, new object[] { "ScoreSurvivorsCaught", points }));
						points = monsterScore.SurvivorsCrazedScore;
						if (points > 0) events.Add((string)getEventString.Invoke(__instance, new object[] { "ScoreSurvivorsCrazed", points }));
						points = monsterScore.TrapsSetOffScore;
						if (points > 0) events.Add((string)getEventString.Invoke(__instance, new object[] { "ScoreTrapsSetOff", num1 }));
					}

					// updateEvents only runs when there is at least one line. Otherwise the
					// screen's finished flag is set directly, so the screen does not wait for
					// events that never start.
					if (events.Count > 0)
					{
						__instance.StartCoroutine((IEnumerator)updateEvents.Invoke(__instance, new object[] { events }));
					}
					else
					{
						// The field is passed by ref, so this marks the instance's events finished.
						___finishedEvents = true;
					}
				}
				else
				{
					// With no game or no local score, events are marked finished and the bar is
					// animated from the current level to itself, so it shows no gain.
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
