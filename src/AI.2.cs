using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using UnityEngine;
using Milkstone.Utils;
using Milkstone.GameUtils.Mode;

namespace Competitive
{
  public static class AI
  {
    /// <summary>
    /// Looked up by name and parameter types, so a change to the game's constructor signature gives
    /// null here and Create fails on Invoke.
    /// </summary>
    private static ConstructorInfo PlayerSpawnData = AccessTools.TypeByName("PlayerSpawnData").GetConstructor(new Type[] { typeof(byte), typeof(int), typeof(ClothingDefinition), typeof(FlashlightDefinition), typeof(int), typeof(Teams), typeof(LightstickColors), typeof(int) });
    /// <summary>
    /// This overload takes a totem and omits the lightstick colour, giving seven arguments instead
    /// of eight.
    /// </summary>
    private static ConstructorInfo PlayerSpawnDataCreature = AccessTools.TypeByName("PlayerSpawnData").GetConstructor(new Type[] { typeof(byte), typeof(int), typeof(ClothingDefinition), typeof(TotemDefinition), typeof(int), typeof(Teams), typeof(int) });

    /// <summary>
    /// A random delay of 0.75 to 1.75 seconds staggers replies, so nearby bots do not all answer
    /// together.
    /// </summary>
    public static IEnumerator Behind(SurvivorController Survivor)
    {
      // These reflection steps fetch the network logic, but neither the result nor the success
      // flag is used before the chat cue is sent.
      Type WhiteNoisePersistentGameData = AccessTools.TypeByName("Logic.Mode.WhiteNoisePersistentGameData");
      FieldInfo networkLogic = WhiteNoisePersistentGameData.GetField("networkLogic", BindingFlags.Instance | BindingFlags.NonPublic);
      MethodInfo TryGetPersistentData = typeof(GameManager).GetMethod("TryGetPersistentData").MakeGenericMethod(WhiteNoisePersistentGameData);
      object[] Parameters = new object[] { null };
      bool persistentSuccess = (bool)TryGetPersistentData.Invoke(null, Parameters);
      object whiteNoisePersistentGameData = Parameters[0];
      WhiteNoiseNetworkLogic NetworkLogic = (WhiteNoiseNetworkLogic)networkLogic.GetValue(whiteNoisePersistentGameData);
      yield return new WaitForSeconds(GameMath.Random.NextFloat(0.75f, 1.75f));
      StageScript.Instance.QuickChatReceived(Survivor.PlayerSlot, 2, 0);
    }

    public static IEnumerator Follow(SurvivorController Survivor)
    {
      Type WhiteNoisePersistentGameData = AccessTools.TypeByName("Logic.Mode.WhiteNoisePersistentGameData");
      FieldInfo networkLogic = WhiteNoisePersistentGameData.GetField("networkLogic", BindingFlags.Instance | BindingFlags.NonPublic);
      MethodInfo TryGetPersistentData = typeof(GameManager).GetMethod("TryGetPersistentData").MakeGenericMethod(WhiteNoisePersistentGameData);
      object[] Parameters = new object[] { null };
      bool persistentSuccess = (bool)TryGetPersistentData.Invoke(null, Parameters);
      object whiteNoisePersistentGameData = Parameters[0];
      WhiteNoiseNetworkLogic NetworkLogic = (WhiteNoiseNetworkLogic)networkLogic.GetValue(whiteNoisePersistentGameData);
      // Waits half a second before checking for bots that are close by.
      yield return new WaitForSeconds(0.5f);
      int survs = 0;
      foreach (SurvivorController survivor in StageScript.Instance.Survivors)
      {
        // Counts only other living bots within 15 units, and each one replies after its own delay.
        if (survivor != Survivor && survivor.IsBot && Vector3.Distance(Survivor.transform.position, survivor.transform.position) < 15f)
        {
          if (!survivor.Data.IsAlive) continue;
          StageScript.Instance.StartCoroutine(AI.Behind(survivor));
          survs++;
        }
      }

      // The caller sends its cue only if at least one bot was counted, so it is never left without
      // an answer.
      if (survs > 0)
      {
        StageScript.Instance.QuickChatReceived(Survivor.PlayerSlot, 0, 0);
      }
    }

    public static void Tape(SurvivorController Survivor)
    {
      StageScript.Instance.ContextualChatReceived(Survivor.PlayerSlot, ContextualTypes.Tape, 0, 0, 0);
    }

    /// <summary>
    /// Each character picked is appended to players, so later picks in the loop and the caller can
    /// see it.
    /// </summary>
    public static List<object> Create(List<CharacterDefinition> players, int investigators, int spawn)
    {
      List<object> x = new List<object>();

      for (int y = 0; y < investigators; y++)
      {
        CharacterDefinition cd = CharacterManager.GetRandomCharacter(Teams.Investigations, players, 1);
        ClothingDefinition cld = CharacterManager.GetRandomClothing(cd, 100);
        FlashlightDefinition fd = CharacterManager.RandomFlashlight();
        int iqr = GameMath.Random.Next(fd.ColorVariations);
        players.Add(cd);

        // Slots start at 101 and spawn points wrap modulo 4; with spawn 3, bots 0 to 2 get points
        // 3, 0 and 1. The byte cast wraps once 101 + y goes past 255.
        x.Add(PlayerSpawnData.Invoke(new object[] { (byte)(101 + y), 1000, cld, fd, iqr, Teams.Investigations, LightstickColors.None, (spawn + y) % 4 }));
      }

      return x;
    }

    public static List<object> CreateMonsters(List<CharacterDefinition> players, int investigators, int spawn)
    {
      List<object> x = new List<object>();

      for (int y = 0; y < investigators; y++)
      {
        CharacterDefinition cd = CharacterManager.GetRandomCharacter(Teams.Monsters, players, 100);
        ClothingDefinition cld = CharacterManager.RandomMonsterClothing(100);
        TotemDefinition td = CharacterManager.RandomTotem(100);
        int iqr = GameMath.Random.Next(td.ColorVariations);
        players.Add(cd);

        // Monster slots start at 111, so more than ten investigator bots would reach the monster
        // slot range.
        x.Add(PlayerSpawnDataCreature.Invoke(new object[] { (byte)(111 + y), 1000, cld, td, iqr, Teams.Monsters, (spawn + y) % 4 }));
      }

      return x;
    }

    public static List<GameObject> Discovered = null;
    public static SurvivorController Tracker = null;
    public static List<SurvivorController> Investigators = null;
    public static GameObject Tracked = null;

    public static void Reset()
    {
      AI.Discovered = new List<GameObject>();
      AI.Tracker = null;
      AI.Investigators = new List<SurvivorController>();
      AI.Tracked = null;
      foreach (SurvivorController Survivor in StageScript.Instance.Survivors)
      {
        if (!Survivor.IsBot) continue;
        AI.Investigators.Add(Survivor);
      }
      // Uses the same ascending exploration order as a group, so element 0 matches what a Split
      // would choose as leader.
      AI.Investigators.Sort((SurvivorController x, SurvivorController y) => x.Data.Exploration.Value.CompareTo(y.Data.Exploration.Value));
    }
  }
}
