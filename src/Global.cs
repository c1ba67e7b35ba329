/*
 * Holds static, mutable state shared across the namespace: two status flags, the last goal
 * position and survivor, a list of catch integers and a cleared-goal count.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Competitive
{
  public static class Global
  {
    public static bool IsInvalid = false;
    public static bool IsOutdated = false;
    public static Vector3 LastGoalPosition = Vector3.zero;
    public static SurvivorData LastSurvivor = null;
    public static List<int> Catches = new List<int>();
    public static int ClearedGoals = 0;
  }
}
