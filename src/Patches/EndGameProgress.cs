/*
 * Replaces the end-of-match flow with two methods written in Harmony's prefix style, and both
 * return false so the game's own versions do not run. Continue picks the next menu from the
 * persisted game data. Start rebuilds the score summary from the last round's scoring, then hands
 * the level bar and the list of score events to the panel's own private coroutines. Game types and
 * private members are reached through reflection by name, so every lookup depends on those names
 * existing in the game at run time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Runtime.CompilerServices;
using HarmonyLib;
using Milkstone.GameUtils.Mode;
using UnityEngine;
namespace Competitive.Patches
{
    public static class EndGameProgress
    {
        /// <summary>
        /// Decides where to go when the end screen is dismissed. Online games dispose the current
        /// game and switch panels by mode, while offline games clear the GameManager and go to the
        /// main menu. If no persistent data is found, nothing happens and false is still returned.
        /// </summary>
        public static bool Continue()
        {
            System.Type type = AccessTools.TypeByName("Logic.Mode.WhiteNoisePersistentGameData");
            // TryGetPersistentData is generic over the persistent data type, which is only known
            // here by name, so the closed generic method is built at run time.
            MethodInfo getPersistentData = typeof(GameManager).GetMethod("TryGetPersistentData").MakeGenericMethod(new Type[] { type });
            MethodInfo getOnline = type.GetProperty("IsOnline").GetGetMethod();
            MethodInfo getMode = type.GetProperty("GameMode").GetGetMethod();
            // A one-slot array for the out parameter; reflection writes the out value back into
            // args[0] after the call.
            object[] args = new object[1];
            // The bool return tells whether persistent data exists, and args[0] is read only in
            // that case.
            if ((bool)getPersistentData.Invoke(null, args))
            {
                object persistentData = args[0];
                bool onlineGame = (bool)getOnline.Invoke(persistentData, null);
                if (onlineGame)
                {
                    GameModes gameMode = (GameModes)getMode.Invoke(persistentData, null);

                    // Only competitive mode leads to the ranked result panel; every other online
                    // mode returns to the match lobby, and both paths dispose the current game
                    // first.
                    if (gameMode == GameModes.Competitive)
                    {
                        ((IDisposable)GameManager.CurrentGame).Dispose();
                        PanelManager.Instance.Switch("UI/Menu/RankedResult", true, true);
                    }
                    else
                    {
                        ((IDisposable)GameManager.CurrentGame).Dispose();
                        PanelManager.Instance.Switch("UI/Menu/MatchLobby", true, true);
                    }
                }
                else
                {
                    // Offline games clear the manager instead of disposing the current game.
                    GameManager.Clear();
                    PanelManager.Instance.Switch("UI/Menu/MainMenu", true, true);
                }
            }

            // Always false, so the original Continue never runs, whichever branch was taken.
            return false;
        }

        /// <summary>
        /// Builds the end screen. It starts the level bar animation and collects one localized line
        /// per scoring event, each with its point value, then either starts the events animation or
        /// marks events finished. ___finishedEvents is the panel's private field, injected by
        /// reference, so assigning it changes the panel itself.
        /// </summary>
        public static bool Start(global::EndGameProgress __instance, ref bool ___finishedEvents)
        {
            // Unlike the persistent type used by Continue, this running game data type is the one
            // that carries LastRoundScore.
            System.Type type = AccessTools.TypeByName("Logic.Mode.WhiteNoiseGameData");

            MethodInfo getLastRoundScore = type.GetProperty("LastRoundScore").GetGetMethod();
            // getEventString, updateEvents and updateLevel are private members of the game's
            // EndGameProgress panel, invoked on __instance so the panel's own formatting and
            // animations are reused.
            MethodInfo getEventString = typeof(global::EndGameProgress).GetMethod("getEventString", BindingFlags.Instance | BindingFlags.NonPublic);
            MethodInfo updateEvents = typeof(global::EndGameProgress).GetMethod("updateEvents", BindingFlags.Instance | BindingFlags.NonPublic);
            MethodInfo updateLevel = typeof(global::EndGameProgress).GetMethod("updateLevel", BindingFlags.Instance | BindingFlags.NonPublic);
            MethodInfo tryGetCurrentGame = typeof(GameManager).GetMethod("TryGetCurrentGame").MakeGenericMethod(new Type[] { type });


            if (__instance.EventsLabel != null)
                __instance.EventsLabel.text = string.Empty;
            List<string> events = new List<string>();
            object[] args = new object[1];
            // The bool result is ignored; whether a game was found is judged only from args[0]
            // being non-null.
            tryGetCurrentGame.Invoke(null, args);
            object game = args[0];
            Scoring.EntityScore entityScore = null;
            if (game != null)
            {
                // GetLocalFullScore gives the local player's score, which is tested below as a
                // survivor or monster score.
                entityScore = ((Scoring)getLastRoundScore.Invoke(game, null)).GetLocalFullScore();
            }

            // The progress values are copied into locals so they can be zeroed without touching
            // PlayerProgressManager.
            int levelProgress = global::PlayerProgressManager.Instance.LevelProgress;
            int previousLevelProgress = global::PlayerProgressManager.Instance.PreviousLevelProgress;
            // From level 1000 on, progress is shown as 0; for example, level 1000 with progress
            // 350 passes 0 to the level bar. Previous and current levels are checked separately,
            // so reaching 1000 this match zeroes only the current value.
            if (global::PlayerProgressManager.Instance.PlayerLevel >= 1000)
                levelProgress = 0;
            if (global::PlayerProgressManager.Instance.PreviousPlayerLevel >= 1000)
                previousLevelProgress = 0;
            if (__instance.EventsLabel != null)
                __instance.EventsLabel.text = string.Empty;



            if (entityScore != null && game != null)
            {
                // Fetched again as the Scoring object itself, for the winner, the game mode and
                // the team totals.
                Scoring lastScore = (Scoring)getLastRoundScore.Invoke(game, null);


                // The arguments are previous level, previous progress, current level and current
                // progress, so the bar animates from the old state to the new one.
                __instance.StartCoroutine((IEnumerator)updateLevel.Invoke(__instance,
                new object[] { global::PlayerProgressManager.Instance.PreviousPlayerLevel, previousLevelProgress, global::PlayerProgressManager.Instance.PlayerLevel, levelProgress }
            ));
                // A monster's score yields null from this cast and skips the survivor block.
                Scoring.SurvivorScore survivorScore = entityScore as Scoring.SurvivorScore;
                if (survivorScore != null)
                {
                    // These bonuses apply only on a survivor win. Example: a non-classic win with
                    // no lightsticks thrown, the compass used, one shout and the player alive
                    // lists Victory 750, NoLightsticks 500 and Survived 250, plus SurvivedTeam 500
                    // if everyone survived.
                    if (lastScore.WinnerTeam == Teams.Survivors)
                    {
                        events.Add((string)getEventString.Invoke(__instance, new object[] { "ScoreVictory", 750 }));

                        // The lightstick and compass bonuses are left out in classic modes.
                        if (!GameModesHelper.IsClassic(lastScore.GameMode))
                        {
                            // No Lightsticks
                            if (survivorScore.LightsticksThrown == 0)
                                events.Add((string)getEventString.Invoke(__instance, new object[] { "ScoreNoLightsticks", 500 }));

                            // No Compass
                            if (survivorScore.CompassActivations == 0)
                                events.Add((string)getEventString.Invoke(__instance, new object[] { "ScoreNoCompass", 1000 }));
                        }

                        // No Shouts
                        if (survivorScore.Shouts == 0)
                            events.Add((string)getEventString.Invoke(__instance, new object[] { "ScoreNoShouts", 200 }));

                        // Survived
                        if (survivorScore.Survived)
                            events.Add((string)getEventString.Invoke(__instance, new object[] { "ScoreSurvived", 250 }));

                        //Everyone survived
                        if (lastScore.EveryoneSurvived)
                            events.Add((string)getEventString.Invoke(__instance, new object[] { "ScoreSurvivedTeam", 500 }));

                    }

                    //My clues
                    int score = survivorScore.PickedTapesScore + survivorScore.SpecialGoalsScore;
                    // From here on, entries are added win or lose, each only when its score is
                    // above zero, so an empty category produces no line.
                    if (score > 0)
                    {
                        events.Add((string)getEventString.Invoke(__instance, new object[] { "ScoreYourClues", score }));
                    }

                    //Other Clues
                    score = survivorScore.GetTeamPickedTapesScore(lastScore) + survivorScore.GetTeamSpecialGoalsScore(lastScore);
                    if (score > 0)
                    {
                        events.Add((string)getEventString.Invoke(__instance, new object[] { "ScoreOtherClues", score }));
                    }
                    //My Sigils
                    score = survivorScore.BrokenSigilsScore;
                    if (score > 0)
                    {
                        events.Add((string)getEventString.Invoke(__instance, new object[] { "ScoreYourSigils", score }));
                    }

                    //Other Sigils
                    score = survivorScore.GetTeamBrokenSigilsScore(lastScore);
                    if (score > 0)
                    {
                        events.Add((string)getEventString.Invoke(__instance, new object[] { "ScoreOtherSigils", score }));
                    }

                    //My batteries
                    score = survivorScore.PickedBatteriesScore;
                    if (score > 0)
                    {
                        events.Add((string)getEventString.Invoke(__instance, new object[] { "ScoreYourBatteries", score }));
                    }

                    //My items
                    score = survivorScore.UsedConsumiblesScore;
                    if (score > 0)
                    {
                        events.Add((string)getEventString.Invoke(__instance, new object[] { "ScoreYourItems", score }));
                    }

                    //Monster stuns
                    score = survivorScore.MonsterFlashesScore;
                    if (score > 0)
                    {
                        events.Add((string)getEventString.Invoke(__instance, new object[] { "ScoreMonsterStuns", score }));
                    }

                    //Survivors saved
                    score = survivorScore.PartnersSavedScore;
                    if (score > 0)
                    {
                        events.Add((string)getEventString.Invoke(__instance, new object[] { "ScoreSurvivorsSaved", score }));
                    }

                    //Totems Disabled
                    score = survivorScore.DisabledTotemScore;
                    if (score > 0)
                    {
                        events.Add((string)getEventString.Invoke(__instance, new object[] { "ScoreTotemsDisabled", score }));
                    }
                }
                // The same pattern applies for the monster; a survivor's score gives null here.
                Scoring.MonsterScore monsterScore = entityScore as Scoring.MonsterScore;
                if (monsterScore != null)
                {
                    // The monster's only fixed bonus is 750 for a monster win; every other line
                    // uses the score's own value.
                    if (lastScore.WinnerTeam == Teams.Monsters)
                        events.Add((string)getEventString.Invoke(__instance, new object[] { "ScoreVictory", 750 }));

                    //Totems
                    int score = monsterScore.TotemsScore;
                    if (score > 0)
                        events.Add((string)getEventString.Invoke(__instance, new object[] { "ScoreTotems", score }));

                    //Survivors killed
                    score = monsterScore.SurvivorsKilledScore;
                    if (score > 0)
                        events.Add((string)getEventString.Invoke(__instance, new object[] { "ScoreSurvivorsKilled", score }));

                    // First-attempt kills are listed only in classic modes, the reverse of the
                    // survivor's classic check.
                    if (GameModesHelper.IsClassic(lastScore.GameMode))
                    {
                        //Survivors killed on the first attempt
                        score = monsterScore.SurvivorsKilledFirstAttemptScore;
                        if (score > 0)
                            events.Add((string)getEventString.Invoke(__instance, new object[] { "ScoreSurvivorsKilledFirstAttempt", score }));
                    }

                    //Survivors caught
                    score = monsterScore.SurvivorsCaughtScore;
                    if (score > 0)
                        events.Add((string)getEventString.Invoke(__instance, new object[] { "ScoreSurvivorsCaught", score }));

                    //Survivors crazed
                    score = monsterScore.SurvivorsCrazedScore;
                    if (score > 0)
                        events.Add((string)getEventString.Invoke(__instance, new object[] { "ScoreSurvivorsCrazed", score }));

                    //Traps
                    score = monsterScore.TrapsSetOffScore;
                    if (score > 0)
                        events.Add((string)getEventString.Invoke(__instance, new object[] { "ScoreTrapsSetOff", score }));
                }

                // With no entries, the events animation is not started and events are marked
                // finished directly; otherwise ___finishedEvents is not assigned here.
                if (events.Count > 0)
                {
                    __instance.StartCoroutine((IEnumerator)updateEvents.Invoke(__instance, new object[] { events }));
                }
                else
                {
                    ___finishedEvents = true;
                }
            }
            else
            {
                // Without a game or a local score, no events are listed and events are marked
                // finished at once.
                ___finishedEvents = true;
                // The current level and progress are passed as the previous ones, so the bar
                // starts and stays at the present state, zeroed for level 1000 and above.
                __instance.StartCoroutine((IEnumerator)updateLevel.Invoke(__instance,
                new object[] { global::PlayerProgressManager.Instance.PlayerLevel, levelProgress, global::PlayerProgressManager.Instance.PlayerLevel, levelProgress }
            ));
            }


            // Always false, so the game's own Start does not build the screen a second time.
            return false;
        }

    }
}
