using System;
using MelonLoader;

namespace Competitive
{
  public static class Emblems
  {
    /// <summary>
    /// Indexed by rank, from 0 to 20. Each row lists the emblem points needed for the first, second
    /// and third skull. A value of -1 is reached by any non-negative score, and 0 gives a skull for
    /// free.
    /// </summary>
    private static int[][] InvestigatorTargets = new int[][] { new int[] { -1, -1, -1 }, // 0
    new int [] { 9, -1, -1}, // 1
    new int [] { 9, 13, 16}, // 2
    new int [] { 9, 13, 16}, // 3
    new int [] { 9, 13, 16}, // 4
    new int [] { 8, 12, 15}, // 5
    new int [] { 8, 12, 15}, // 6
    new int [] { 8, 12, 15}, // 7
    new int [] { 8, 12, 15}, // 8
    new int [] { 7, 11, 15}, // 9
    new int [] { 7, 11, 15}, // 10
    new int [] { 7, 11, 15}, // 11
    new int [] { 7, 11, 15}, // 12
    new int [] { 6, 10, 14}, // 13
    new int [] { 6, 10, 14}, // 14
    new int [] { 6, 10, 14}, // 15
    new int [] { 0, 10, 14}, // 16
    new int [] { 0, 9, 14}, // 17
    new int [] { 0, 9, 14}, // 18
    new int [] { 0, 9, 14}, // 19
    new int [] { 0, 9, 14}, // 20
    };
    /// <summary>
    /// Same layout as the investigator table, with slightly lower second and third targets in the
    /// middle ranks.
    /// </summary>
    private static int[][] CreatureTargets = new int[][] { new int[] { -1, -1, -1 }, // 0
    new int [] { 9, -1, -1}, // 1
    new int [] { 9, 12, 15}, // 2
    new int [] { 9, 12, 15}, // 3
    new int [] { 9, 12, 15}, // 4
    new int [] { 8, 11, 14}, // 5
    new int [] { 8, 11, 14}, // 6
    new int [] { 8, 11, 14}, // 7
    new int [] { 8, 11, 14}, // 8
    new int [] { 7, 10, 14}, // 9
    new int [] { 7, 10, 14}, // 10
    new int [] { 7, 10, 14}, // 11
    new int [] { 7, 10, 14}, // 12
    new int [] { 6, 10, 14}, // 13
    new int [] { 6, 10, 14}, // 14
    new int [] { 6, 10, 14}, // 15
    new int [] { 0, 10, 14}, // 16
    new int [] { 0, 9, 14}, // 17
    new int [] { 0, 9, 14}, // 18
    new int [] { 0, 9, 14}, // 19
    new int [] { 0, 9, 14}, // 20
    };

    public static int MonsterFlashes = 0;

    public static int Calculate(Scoring matchScore)
    {
      // 0 = Current Rank
      // 1 = Current Skulls
      int[] Progress;

      int EmblemPoints = 0;
      int Rank = -1;
      // Invalid matches and games with one survivor or fewer award nothing.
      if (Global.IsInvalid) return 0;
      if (matchScore.Survivors.Count <= 1) return 0;
      Scoring.MonsterScore Monster = matchScore.GetLocalFullScore() as Scoring.MonsterScore;
      Scoring.SurvivorScore Investigator;
      if (Monster != null)
      {
        Progress = Competitive.Rank.Calculate(Monster.Rank - 1000);
        int A = Progress[0];
        int T = Progress[1];
        // Scales results to a four-survivor match; with 2 survivors F is 2, so 3 catches count as
        // 6.
        float F = 4f / matchScore.Survivors.Count;
        int SC = Monster.SurvivorsCaught;
        int SCR = Monster.SurvivorsCrazed;
        int SK = Monster.SurvivorsKilled;
        int SOD = Monster.TrapsSetOff;
        Melon.Instance.LoggerInstance.Msg($"Current Rank    : Rank {A}");
        Melon.Instance.LoggerInstance.Msg($"Current Skulls  : {T} / {Competitive.Rank.Thresholds[A]}");
        Melon.Instance.LoggerInstance.Msg($"Thresholds      : {CreatureTargets[A][0]} - {CreatureTargets[A][1]} - {CreatureTargets[A][2]}");
        Melon.Instance.LoggerInstance.Msg($"Survivor Catches: {SC} / {matchScore.Survivors.Count * 2}");
        Melon.Instance.LoggerInstance.Msg($"Survivors Killed: {SK} / {matchScore.Survivors.Count}");
        // Rank is still -1 at this point, so this log line always shows -1.
        Melon.Instance.LoggerInstance.Msg($"Gained Skulls   : {Rank}");
        int catches = 0;
        for (int i = 0; i < Global.Catches.Count; i++)
        {
          catches += Global.Catches[i];
        }
        // Spectacular Execution
        EmblemPoints += (int)Math.Min(Math.Max(Math.Round(catches * F), 0), 8);
        // Spectacular Slayer
        EmblemPoints += (int)Math.Min(Math.Max(Math.Round(Monster.SurvivorsKilled * 2f * F), 0), 8);
        Melon.Instance.LoggerInstance.Msg($"Emblem Points: {EmblemPoints}");
        // Rank starts at -1, so a match gives between -1 and 2 skulls; failing the first target
        // loses one.
        if (EmblemPoints >= CreatureTargets[A][0]) Rank++;
        if (EmblemPoints >= CreatureTargets[A][1]) Rank++;
        if (EmblemPoints >= CreatureTargets[A][2]) Rank++;
        // Caps gains at the skulls left in this rank. With T 4 and threshold 5, a gain of 2
        // becomes 1. Losses are not limited here.
        if (T + Rank > Competitive.Rank.Thresholds[A]) Rank = Competitive.Rank.Thresholds[A] - T;
        Melon.Instance.LoggerInstance.Msg($"Gained {Rank} Skulls.");
        // Returned in pips, at 25 per skull, matching Rank.Calculate.
        return Rank * 25;
      } else {
        Investigator = matchScore.GetLocalFullScore() as Scoring.SurvivorScore;

        if (Investigator != null)
        {
          // The stored rank carries a 1000 offset, which is removed before the pips are converted.
          Progress = Competitive.Rank.Calculate(Investigator.Rank - 1000);
          int A = Progress[0];
          int T = Progress[1];
          EmblemPoints += matchScore.TotalSpecialGoals + matchScore.TotalSigilsBroken + matchScore.TotalTapesPicked;
          if (EmblemPoints >= InvestigatorTargets[A][0]) Rank++;
          if (EmblemPoints >= InvestigatorTargets[A][1]) Rank++;
          if (EmblemPoints >= InvestigatorTargets[A][2]) Rank++;
          if (T + Rank > Competitive.Rank.Thresholds[A]) Rank = Competitive.Rank.Thresholds[A] - T;
          Melon.Instance.LoggerInstance.Msg($"Current Rank         : Rank {A}");
          Melon.Instance.LoggerInstance.Msg($"Current Skulls       : {T} / {Competitive.Rank.Thresholds[A]}");
          Melon.Instance.LoggerInstance.Msg($"Thresholds           : {InvestigatorTargets[A][0]} - {InvestigatorTargets[A][1]} - {InvestigatorTargets[A][2]}");
          Melon.Instance.LoggerInstance.Msg($"Tape Recorders Found : {matchScore.TotalTapesPicked}");
          Melon.Instance.LoggerInstance.Msg($"Special Clues Solved : {matchScore.TotalSpecialGoals}");
          Melon.Instance.LoggerInstance.Msg($"Sigils Broken        : {matchScore.TotalSigilsBroken}");
          Melon.Instance.LoggerInstance.Msg($"Ranking Skulls Gained: {Rank}");

          return Rank * 25;
        }

        return 0;
      }
    }
  }
}
