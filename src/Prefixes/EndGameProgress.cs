/*
 * Replaces the end-of-match progress screen's start-up with a Harmony prefix that always returns
 * false, so the game's own Start never runs. It reads the current match data and several private
 * screen methods by reflection. It starts the level bar coroutine, then builds a list of bonus
 * lines for the local player as survivor or monster and hands that list to the events coroutine.
 * When there is no match data or no local score, it skips the bonus list, marks events as finished
 * and only animates the level bar. Plugin.Finalizer is attached as the finalizer, so Harmony runs
 * it after this prefix as well.
 */
using HarmonyLib;
using Milkstone.GameUtils.Mode;
using Milkstone.UnityExtensions;
using Pro;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Competitive.Prefixes
{
    public static class EndGameProgress
    {
        /// <summary>
        /// Registers Start as a prefix on the game's EndGameProgress.Start, with Plugin.Finalizer
        /// as the finalizer for the same method.
        /// </summary>
        public static void Harmonize(Harmony Patcher)
        {
            Patcher.Patch(
                typeof(global::EndGameProgress).GetMethod("Start", Plugin.All),
                prefix: new HarmonyMethod(typeof(EndGameProgress).GetMethod(nameof(Start))),
                finalizer: new HarmonyMethod(typeof(Plugin).GetMethod(nameof(Plugin.Finalizer)))
            );
        }
        /// <summary>
        /// Harmony injects the screen's private finishedEvents field by reference as
        /// ___finishedEvents, so assigning it changes the instance. Returning false skips the
        /// game's Start on every call.
        /// </summary>
        public static bool Start(global::EndGameProgress __instance, ref bool ___finishedEvents)
        {
            // The game data type is resolved by name on each call, so TypeByName returns null if
            // the game no longer has that type, and the next line then throws.
            var typeWhiteNoiseGameData = AccessTools.TypeByName("Logic.Mode.WhiteNoiseGameData");
            MethodInfo propertyLastRoundScoreGetter = typeWhiteNoiseGameData.GetProperty("LastRoundScore").GetGetMethod();

            // All three private screen methods are invoked below. getEventString turns a key and a
            // point value into the string added to events. updateLevel and updateEvents return the
            // enumerators that StartCoroutine runs.
            MethodInfo methodGetEventString = typeof(global::EndGameProgress).GetMethod("getEventString", Plugin.All);
            MethodInfo methodUpdateEvents = typeof(global::EndGameProgress).GetMethod("updateEvents", Plugin.All);
            MethodInfo methodUpdateLevel = typeof(global::EndGameProgress).GetMethod("updateLevel", Plugin.All);

            // TryGetCurrentGame is generic, so it must be closed over the game data type found
            // above before it can be invoked.
            MethodInfo methodTryGetCurrentGame = typeof(GameManager).GetMethod(nameof(GameManager.TryGetCurrentGame)).MakeGenericMethod(typeWhiteNoiseGameData);

            if (__instance.EventsLabel != null)
            {
                __instance.EventsLabel.text = string.Empty;
            }

            var events = new List<string>();

            // The single null slot holds the method's by-ref argument. Reflection writes that
            // value back into the array, which is why arguments[0] is read after the call.
            var arguments = new object[] { null };
            methodTryGetCurrentGame.Invoke(null, arguments);
            var whiteNoiseGameData = arguments[0];

            // localScore stays null when there is no current game, which sends control to the
            // fallback branch at the end.
            Scoring.EntityScore localScore = null;
            if (whiteNoiseGameData != null)
            {
                localScore = ((Scoring)propertyLastRoundScoreGetter.Invoke(whiteNoiseGameData, null)).GetLocalFullScore();
            }


            // These locals are what updateLevel receives as the current and previous progress.
            // Keeping them in locals lets the level cap below replace them without writing to the
            // manager.
            var levelProgress = global::PlayerProgressManager.Instance.LevelProgress;
            var previousLevelProgress = global::PlayerProgressManager.Instance.PreviousLevelProgress;

            if (global::PlayerProgressManager.Instance.PlayerLevel >= 1000)
            {
                // At level 1000 or above, the progress passed on is forced to 0. For example, a
                // player at level 1000 gets an empty bar instead of the stored progress. The
                // previous level is capped the same way just below.
                levelProgress = 0;
            }
            if (global::PlayerProgressManager.Instance.PreviousPlayerLevel >= 1000)
            {
                previousLevelProgress = 0;
            }
            __instance.EventsLabel.text = string.Empty;
            // The game data is needed here as well as the score, because lastRoundScore is read
            // from it again to judge the winner and the team totals.
            if (localScore != null && whiteNoiseGameData != null)
            {
                var lastRoundScore = (Scoring)propertyLastRoundScoreGetter.Invoke(whiteNoiseGameData, null);
                // The level bar animates from the previous level and progress to the current ones.
                // It runs alongside the events coroutine started at the end.
                __instance.StartCoroutine((IEnumerator)methodUpdateLevel.Invoke(__instance, new object[] { global::PlayerProgressManager.Instance.PreviousPlayerLevel, previousLevelProgress, global::PlayerProgressManager.Instance.PlayerLevel, levelProgress }));

                // A local score is checked against both the survivor and the monster type. Each
                // branch appends its own lines in the order written, so the list order is fixed.
                if (localScore is Scoring.SurvivorScore localScoreSurvivor)
                {
                    // Win bonuses need the survivors' team to have won, but the clue, sigil, item
                    // and rescue lines further down are added on a loss too. For example, a
                    // non-classic survivor win with no lightsticks, no compass use, no shouts and
                    // the player alive adds five lines worth 750, 500, 1000, 200 and 250.
                    if (lastRoundScore.WinnerTeam == Teams.Survivors)
                    {
                        events.Add((string)methodGetEventString.Invoke(__instance, new object[] { "ScoreVictory", 750 }));

                        // The lightstick and compass bonuses are skipped in classic mode.
                        if (!lastRoundScore.GameMode.IsClassic())
                        {
                            if (localScoreSurvivor.LightsticksThrown == 0)
                            {
                                events.Add((string)methodGetEventString.Invoke(__instance, new object[] { "ScoreNoLightsticks", 500 }));
                            }

                            if (localScoreSurvivor.CompassActivations == 0)
                            {
                                events.Add((string)methodGetEventString.Invoke(__instance, new object[] { "ScoreNoCompass", 1000 }));
                            }
                        }

                        if (localScoreSurvivor.Shouts == 0)
                        {
                            events.Add((string)methodGetEventString.Invoke(__instance, new object[] { "ScoreNoShouts", 200 }));
                        }

                        if (localScoreSurvivor.Survived)
                        {
                            events.Add((string)methodGetEventString.Invoke(__instance, new object[] { "ScoreSurvived", 250 }));
                        }

                        // EveryoneSurvived comes from the round score, not the player's own score,
                        // so every survivor on a winning team gets this line together.
                        if (lastRoundScore.EveryoneSurvived)
                        {
                            events.Add((string)methodGetEventString.Invoke(__instance, new object[] { "ScoreSurvivedTeam", 500 }));
                        }
                    }

                    // The player's own clue points combine picked tapes and special goals. From
                    // here on, each category is listed only when its value is above zero, so a
                    // zero never shows as a line.
                    var score = localScoreSurvivor.PickedTapesScore + localScoreSurvivor.SpecialGoalsScore;
                    if (score > 0)
                    {
                        events.Add((string)methodGetEventString.Invoke(__instance, new object[] { "ScoreYourClues", score }));
                    }

                    // The team figures are computed from the round score passed in and are listed
                    // under the other-clues key.
                    score = localScoreSurvivor.GetTeamPickedTapesScore(lastRoundScore) + localScoreSurvivor.GetTeamSpecialGoalsScore(lastRoundScore);
                    if (score > 0)
                    {
                        events.Add((string)methodGetEventString.Invoke(__instance, new object[] { "ScoreOtherClues", score }));
                    }

                    score = localScoreSurvivor.BrokenSigilsScore;
                    if (score > 0)
                    {
                        events.Add((string)methodGetEventString.Invoke(__instance, new object[] { "ScoreYourSigils", score }));
                    }

                    score = localScoreSurvivor.GetTeamBrokenSigilsScore(lastRoundScore);
                    if (score > 0)
                    {
                        events.Add((string)methodGetEventString.Invoke(__instance, new object[] { "ScoreOtherSigils", score }));
                    }

                    score = localScoreSurvivor.PickedBatteriesScore;
                    if (score > 0)
                    {
                        events.Add((string)methodGetEventString.Invoke(__instance, new object[] { "ScoreYourBatteries", score }));
                    }

                    score = localScoreSurvivor.UsedConsumiblesScore;
                    if (score > 0)
                    {
                        events.Add((string)methodGetEventString.Invoke(__instance, new object[] { "ScoreYourItems", score }));
                    }

                    score = localScoreSurvivor.MonsterFlashesScore;
                    if (score > 0)
                    {
                        events.Add((string)methodGetEventString.Invoke(__instance, new object[] { "ScoreMonsterStuns", score }));
                    }

                    score = localScoreSurvivor.PartnersSavedScore;
                    if (score > 0)
                    {
                        events.Add((string)methodGetEventString.Invoke(__instance, new object[] { "ScoreSurvivorsSaved", score }));
                    }

                    score = localScoreSurvivor.DisabledTotemScore;
                    if (score > 0)
                    {
                        events.Add((string)methodGetEventString.Invoke(__instance, new object[] { "ScoreTotemsDisabled", score }));
                    }
                }
                if (localScore is Scoring.MonsterScore localScoreMonster)
                {
                    // The monster victory line uses the same key and the same 750 points as the
                    // survivor one.
                    if (lastRoundScore.WinnerTeam == Teams.Monster)
                    {
                        events.Add((string)methodGetEventString.Invoke(__instance, new object[] { "ScoreVictory", 750 }));
                    }

                    int score = localScoreMonster.TotemsScore;
                    if (score > 0)
                    {
                        events.Add((string)methodGetEventString.Invoke(__instance, new object[] { "ScoreTotems", score }));
                    }

                    score = localScoreMonster.SurvivorsKilledScore;
                    if (score > 0)
                    {
                        events.Add((string)methodGetEventString.Invoke(__instance, new object[] { "ScoreSurvivorsKilled", score }));
                    }

                    // First-attempt kills are listed only in classic mode, the reverse of the
                    // survivor rule for compass and lightsticks.
                    if (lastRoundScore.GameMode.IsClassic())
                    {
                        score = localScoreMonster.SurvivorsKilledFirstAttemptScore;
                        if (score > 0)
                        {
                            events.Add((string)methodGetEventString.Invoke(__instance, new object[] { "ScoreSurvivorsKilledFirstAttempt", score }));
                        }
                    }

                    score = localScoreMonster.SurvivorsCaughtScore;
                    if (score > 0)
                    {
                        events.Add((string)methodGetEventString.Invoke(__instance, new object[] { "ScoreSurvivorsCaught", score }));
                    }

                    score = localScoreMonster.SurvivorsCrazedScore;
                    if (score > 0)
                    {
                        events.Add((string)methodGetEventString.Invoke(__instance, new object[] { "ScoreSurvivorsCrazed", score }));
                    }

                    score = localScoreMonster.TrapsSetOffScore;
                    if (score > 0)
                    {
                        events.Add((string)methodGetEventString.Invoke(__instance, new object[] { "ScoreTrapsSetOff", score }));
                    }
                }

                // With no lines, the events coroutine is never started and the flag is set
                // directly, so finishedEvents still ends up true.
                if (events.Count > 0)
                {
                    __instance.StartCoroutine((IEnumerator)methodUpdateEvents.Invoke(__instance, new object[] { events }));
                }
                else
                {
                    ___finishedEvents = true;
                }
            }
            else
            {
                // Without match data, events are marked done at once. The level bar then runs from
                // the current level with its stored progress to the current level with the capped
                // progress; at level 1000, for example, it moves from the stored progress to 0.
                ___finishedEvents = true;

                __instance.StartCoroutine((IEnumerator)methodUpdateLevel.Invoke(__instance, new object[] { global::PlayerProgressManager.Instance.PlayerLevel, global::PlayerProgressManager.Instance.LevelProgress, global::PlayerProgressManager.Instance.PlayerLevel, levelProgress }));
            }

            return false;
        }
    }
}
