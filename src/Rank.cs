/*
 * Converts a stored pip total into a rank and progress, and formats the rank as a coloured or
 * plain label. Ranks count down: Calculate starts at 20 and spends Thresholds[rank] × 25 pips for
 * each step toward 1, so rank 1 is the top.
 */
namespace Competitive
{
    public static class Rank
    {
        /// <summary>
        /// Indexed by rank; entry r is the number of 25-pip steps needed to leave rank r for r − 1.
        /// Entries 0 and 1 are never spent, because Calculate stops at rank 1.
        /// </summary>
        public static int[] Thresholds = new int[]
        {
            0,  // None
            0,  // Rookie
            5,  // Private
            5,  // Officer
            5,  // Analyst
            5,  // Inspector
            5,  // Detective
            5,  // Specialist
            5,  // Expert
            5,  // Researcher
            5,  // Tracker
            5,  // Hunter
            5,  // Stalker
            4,  // Summoner
            4,  // Fanatic
            4,  // Zealot
            4,  // Cultic
            4,  // Abyssal
            4,  // Occult
            3,  // Shadowmancer
            3   // Eldritch
        };
        /// <summary>
        /// The stored value carries a 1000 offset, which is removed first. For example, 1100 gives
        /// Calculate(100) = rank 19, which is wrapped in the [ab713c] colour tag and closed by [-].
        /// </summary>
        public static string Color(string input, int pips)
        {
            int rank = Rank.Calculate(pips - 1000)[0];
            if (rank >= 17 && rank <= 20)
                return $"[ab713c]{input}[-]";
            if (rank >= 13 && rank <= 16)
                return $"[ffd65a]{input}[-]";
            if (rank >= 9 && rank <= 12)
                return $"[199b1e]{input}[-]";
            if (rank >= 5 && rank <= 8)
                return $"[ac3ee3]{input}[-]";
            if (rank >= 1 && rank <= 4)
                return $"[ff0000]{input}[-]";
            else
                return "Unknown";
        }
        /// <summary>
        /// Uses the same offset and bands as Color, but every band gives the plain text "Rank N".
        /// </summary>
        public static string Display(int pips)
        {
            int rank = Rank.Calculate(pips - 1000)[0];
            if (rank >= 17 && rank <= 20)
                return $"Rank {rank}";
            if (rank >= 13 && rank <= 16)
                return $"Rank {rank}";
            if (rank >= 9 && rank <= 12)
                return $"Rank {rank}";
            if (rank >= 5 && rank <= 8)
                return $"Rank {rank}";
            if (rank >= 1 && rank <= 4)
                return $"Rank {rank}";
            else
                return "Unknown";
        }
        /// <summary>
        /// For example, 100 pips at rank 20 spends 75 and leaves 25 at rank 19, which needs 75
        /// more, so the result is {19, 1}. A total of zero or less skips the loop and stays at rank
        /// 20; once rank 1 is reached, all remaining pips stay as progress.
        /// </summary>
        public static int[] Calculate(int currentPips)
        {
            // Isolate the base variables we'll be using to calculate the rank and progress.
            int rank = 20;
            int pips = currentPips;
            // Remove spent pips and lower rank until currentPips is less than the threshold.
            while (pips > 0)
            {
                // If we're at the lowest rank, exit.
                if (rank == 1 || pips < (Rank.Thresholds[rank] * 25))
                    break;
                pips -= (Rank.Thresholds[rank] * 25);
                rank--;
            }
            // Return the final array.
            return new int[] { rank, pips / 25 };
        }
    }
}
