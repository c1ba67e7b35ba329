using System;

namespace Competitive
{
  public static class Rank
  {
    /// <summary>
    /// Skulls needed to leave each rank, indexed by rank. Index 0 is never used, and rank 1 has no
    /// threshold because it is the top.
    /// </summary>
    public static int[] Thresholds = new int[] { 0, 0, 5, 5, 5, 5, 5, 5, 5, 5, 5, 5, 5, 4, 4, 4, 4, 4, 4, 3, 3 };

    public static string Display(int pips)
    {
      Random Random = new Random();

      // The result is always between 1 and 20, so "Unknown" is never returned for any input.
      int A = Calculate(pips - 1000)[0];
      if (A >= 17 && A <= 20) return $"[ab713c]Rank {A}[-]";
      if (A >= 13 && A <= 16) return $"[ffd65a]Rank {A}[-]";
      if (A >= 9 && A <= 12) return $"[199b1e]Rank {A}[-]";
      if (A >= 5 && A <= 8) return $"[ac3ee3]Rank {A}[-]";
      if (A >= 1 && A <= 4) return $"[ff0000]Rank {A}[-]";
      return "Unknown";
    }

    /// <summary>
    /// Counts down from rank 20, spending 25 pips per skull. For example, 130 pips pays 75 for rank
    /// 20, then 55 is not enough for rank 19, giving rank 19 with 2 skulls. Zero or negative input
    /// stays at rank 20, and a negative remainder gives a negative skull count.
    /// </summary>
    public static int[] Calculate(int currentPips)
    {
      int remainingPips = currentPips;
      int calculatedRank = 20;

      while (remainingPips > 0)
      {
        if (calculatedRank == 1) break;
        if (remainingPips >= Thresholds[calculatedRank] * 25)
        {
          remainingPips -= Thresholds[calculatedRank] * 25;
          calculatedRank -= 1;
        }
        else break;
      }

      return new int[] { calculatedRank, remainingPips / 25 };
    }
  }
}
