/*
 * Turns the local player's match score into a rank change measured in stored pips. Calculate gets
 * the current rank and progress from the score's Rank through Rank.Calculate. It then tallies
 * match pips from creature stats (catches plus kills) or from investigator stats (survival plus
 * cleared goals), read from Plugin.Instance under BepInEx and from Global under MelonLoader, and counts how many of that rank's
 * three targets the tally meets. Both target tables use the same rank numbers as Rank.Thresholds.
 */
using System;
using Logic.Mode;

namespace Competitive
{
    public static class Emblems
    {
        /// <summary>
        /// Three non-decreasing investigator targets for each rank; a target of int.MaxValue is met
        /// only by a tally of int.MaxValue.
        /// </summary>
        private static int[][] InvestigatorTargets = new int[][]
        {
            new int[] { int.MaxValue, int.MaxValue, int.MaxValue }, // None
            new int[] { 16, int.MaxValue, int.MaxValue },           // Rookie
            new int[] { 8, 16, int.MaxValue },                      // Private
            new int[] { 8, 16, int.MaxValue },                      // Officer
            new int[] { 8, 16, int.MaxValue },                      // Analyst
            new int[] { 5, 8, 16 },                                 // Inspector
            new int[] { 5, 8, 16 },                                 // Detective
            new int[] { 5, 8, 16 },                                 // Specialist
            new int[] { 5, 8, 16 },                                 // Expert
            new int[] { 2, 5, 16 },                                 // Researcher
            new int[] { 2, 5, 16 },                                 // Tracker
            new int[] { 2, 5, 16 },                                 // Hunter
            new int[] { 2, 5, 16 },                                 // Stalker
            new int[] { 2, 5, 8 },                                  // Summoner
            new int[] { 2, 5, 8 },                                  // Fanatic
            new int[] { 2, 5, 8 },                                  // Zealot
            new int[] { 2, 5, 8 },                                  // Cultic
            new int[] { 1, 2, 5 },                                  // Abyssal
            new int[] { 1, 2, 5 },                                  // Occult
            new int[] { 1, 2, 5 },                                  // Shadowmancer
            new int[] { 1, 2, 5 }                                   // Eldritch
        };
        /// <summary>
        /// Creature targets for each rank. Creature pips are clamped to at least 0, so any tally
        /// meets a target of −1 or 0.
        /// </summary>
        private static int[][] CreatureTargets = new int[][]
        {
            new int[] { -1, -1, -1 },                               // None
            new int[] { 8, -1, -1 },                                // Rookie
            new int[] { 8, 10, 12 },                                // Private
            new int[] { 8, 10, 12 },                                // Officer
            new int[] { 8, 10, 12 },                                // Analyst
            new int[] { 6, 8, 12 },                                 // Inspector
            new int[] { 6, 8, 12 },                                 // Detective
            new int[] { 6, 8, 12 },                                 // Specialist
            new int[] { 6, 8, 12 },                                 // Expert
            new int[] { 4, 6, 12 },                                 // Researcher
            new int[] { 4, 6, 12 },                                 // Tracker
            new int[] { 4, 6, 12 },                                 // Hunter
            new int[] { 4, 6, 12 },                                 // Stalker
            new int[] { 2, 4, 8 },                                  // Summoner
            new int[] { 2, 4, 8 },                                  // Fanatic
            new int[] { 2, 4, 8 },                                  // Zealot
            new int[] { 0, 4, 8 },                                  // Cultic
            new int[] { 0, 2, 4 },                                  // Abyssal
            new int[] { 0, 2, 4 },                                  // Occult
            new int[] { 0, 2, 4 },                                  // Shadowmancer
            new int[] { 0, 2, 4 }                                   // Eldritch
        };
        public static int MonsterFlashes = 0;
        /// <summary>
        /// Returns the amount to add to the stored rank value, always a multiple of 25.
        /// pipsAwarded starts at −1 and gains one for each target met, so it lies between −1 and
        /// 2 before the cap, and meeting no target returns −25. For example, an investigator at
        /// rank 20 (targets 1, 2 and 5) who survived with Cleared 0 has 8 pips, meets all three
        /// targets and gets 2, which is +50.
        /// </summary>
        public static int Calculate(Scoring matchScore)
        {
            int rank, progress; // This will hold our returned values from Rank.Calculate.
            int pips = 0; // This will hold our total pips.
            int pipsAwarded = -1; // This is the amount of pips we're giving the player.
            // Make sure we played in a valid lobby.
            // The match state lives in the plugin under BepInEx and in Global under MelonLoader.
            bool ranking = Plugin.Instance != null ? Plugin.Instance.Ranking : !Global.IsInvalid;
            var Catches = Plugin.Instance != null ? Plugin.Instance.Catches : Global.Catches;
            int Cleared = Plugin.Instance != null ? Plugin.Instance.Cleared : Global.ClearedGoals;
            if (!ranking || matchScore.Survivors.Count <= 1)
                return 0; // This is not a valid lobby.
            // Check the player's score.
            switch (matchScore.GetLocalFullScore())
            {
                case Scoring.MonsterScore monsterScore:
                    // The score's Rank carries the 1000 offset, which is removed before calling
                    // Rank.Calculate.
                    rank = Rank.Calculate(monsterScore.Rank - 1000)[0];
                    progress = Rank.Calculate(monsterScore.Rank - 1000)[1];
                    // Tally up the pips.
                    // Scale variable stats to available targets.
                    float targetScale = 4f / matchScore.Survivors.Count;
                    int killed = monsterScore.SurvivorsKilled;
                    int catches = 0;
                    for (int i = 0; i < Catches.Count; i++)
                        catches += Catches[i];
                    // Each stat is rounded and clamped to 0..8, so the tally lies between 0 and
                    // 16. At scale 1.0, 3 catches give 3 and 2 kills give 4, for a total of 7.
                    pips += (int)Math.Min(Math.Max(Math.Round(catches * targetScale), 0), 8);
                    pips += (int)Math.Min(Math.Max(Math.Round(killed * 2 * targetScale), 0), 8);
                    if (pips >= CreatureTargets[rank][0])
                        pipsAwarded++;
                    if (pips >= CreatureTargets[rank][1])
                        pipsAwarded++;
                    if (pips >= CreatureTargets[rank][2])
                        pipsAwarded++;
                    // Keeps a gain from passing the next rank boundary: at rank 19 (threshold 3)
                    // with progress 2, a result of 2 is cut to 1, which lands exactly on the
                    // boundary. Negative results are not limited here.
                    if (progress + pipsAwarded > Rank.Thresholds[rank])
                        pipsAwarded = Rank.Thresholds[rank] - progress;
                    break;
                case Scoring.SurvivorScore investigatorScore:
                    rank = Rank.Calculate(investigatorScore.Rank - 1000)[0];
                    progress = Rank.Calculate(investigatorScore.Rank - 1000)[1];
                    // Tally up the pips.
                    pips += investigatorScore.Survived ? 8 : 0;
                    pips += Cleared;
                    if (pips >= InvestigatorTargets[rank][0])
                        pipsAwarded++;
                    if (pips >= InvestigatorTargets[rank][1])
                        pipsAwarded++;
                    if (pips >= InvestigatorTargets[rank][2])
                        pipsAwarded++;
                    if (progress + pipsAwarded > Rank.Thresholds[rank])
                        pipsAwarded = Rank.Thresholds[rank] - progress;
                    break;
                // Any other score type, or a null score, earns nothing.
                default:
                    return 0;
            }
            // We'll return the total multiplied by 25, or 0 if we have no qualifying data.
            return pipsAwarded * 25;
        }
    }
}
