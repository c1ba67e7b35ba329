/*
 * Keeps a global list of investigator groups, each with a random color, a leader, and two
 * per-group lists of goal objects it has contextualized or remembered. Reset empties the group
 * list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Milkstone.Utils;

namespace Competitive
{
  public static class Splits
  {
    public static List<Split> Groups = new List<Split>();

    public class Split
    {
      public readonly List<SurvivorController> Investigators;
      /// <summary>
      /// Each channel is drawn independently from the range 0 to 1, so every Split gets its own
      /// color when it is constructed.
      /// </summary>
      public readonly Color Color = new Color(
        GameMath.Random.NextFloat(0f, 1f),
        GameMath.Random.NextFloat(0f, 1f),
        GameMath.Random.NextFloat(0f, 1f)
      );
      private readonly List<GameObject> Contextualized = new List<GameObject>();
      public GameObject CurrentGoal = null;
      public SurvivorController Leader = null;
      private readonly List<GameObject> Remembered = new List<GameObject>();

      public Split(List<SurvivorController> Investigators)
      {
        this.Investigators = Investigators;
        // Sorts the caller's list in place, ascending by Exploration.Value, so Leader is the
        // member with the lowest value; an empty list makes Investigators[0] throw.
        Investigators.Sort((SurvivorController x, SurvivorController y) => x.Data.Exploration.Value.CompareTo(y.Data.Exploration.Value));
        this.Leader = this.Investigators[0];
      }

      /// <summary>
      /// Returns true only the first time a given object is added; null is ignored and returns
      /// false.
      /// </summary>
      public bool Contextualize(GameObject goalInstance)
      {
        if (goalInstance == null) return false;
        if (!this.Contextualized.Contains(goalInstance))
        {
          this.Contextualized.Add(goalInstance);
          return true;
        } else {
          return false;
        }
      }

      public bool IsContextualized(GameObject goalInstance)
      {
        if (goalInstance == null) return false;
        return this.Contextualized.Contains(goalInstance);
      }

      public bool IsRemembered(GameObject goalInstance)
      {
        if (goalInstance == null) return false;
        return this.Remembered.Contains(goalInstance);
      }

      public bool Remember(GameObject goalInstance)
      {
        if (goalInstance == null) return false;
        bool isNew = false;
        // isNew is read before the add, so the return value is true only the first time an object
        // is remembered.
        if (!this.Remembered.Contains(goalInstance)) isNew = true;
        this.Remembered.Add(goalInstance);
        return isNew;
      }
    }

    public static void Reset()
    {
      Splits.Groups.Clear();
    }
  }
}
