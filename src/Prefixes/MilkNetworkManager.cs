/*
 * Before a game starts, fills in the loadout of the spawn-list entry in slot 100 from the co-op
 * fields of the WhiteNoise server behaviour. Any co-op clothing or totem left null is replaced by
 * a random clothing, totem and totem colour. StartGame is a Harmony prefix with no return value,
 * so the original StartGame then runs with the edited entries.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

using HarmonyLib;

using UnityEngine;

using Milkstone.Utils.UI;

namespace Competitive.Prefixes
{
  public static class MilkNetworkManager
  {
    public static void Harmonize(Harmony Patcher)
    {
      Patcher.Patch(
        typeof(global::MilkNetworkManager).GetMethod("StartGame"),
        new HarmonyMethod(typeof(MilkNetworkManager).GetMethod("StartGame")), null, null,
        new HarmonyMethod(typeof(Plugin).GetMethod("Finalizer")));
    }

    /// <summary>
    /// __0 is the original's first argument. Its type is logged, and its private spawnList is
    /// walked as a plain IEnumerable.
    /// </summary>
    public static void StartGame(ref object __0)
    {
      Plugin.Instance.LoggerInstance.LogMessage(__0.GetType());
      foreach (object spawnData in (IEnumerable)__0.GetType().GetField("spawnList", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(__0))
      {
        // An entry is edited only if its type has the seven-parameter constructor tested here and
        // its private byte slot equals 100.
        if (spawnData.GetType().GetConstructor(new Type[] { typeof(byte), typeof(int), typeof(global::ClothingDefinition), typeof(global::TotemDefinition), typeof(int), typeof(Teams), typeof(int) }) != null && (byte)spawnData.GetType().GetField("slot", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(spawnData) == 100)
        {
          object serverBehaviour = global::MilkNetworkManager.singleton.ServerBehaviour.GetComponent(AccessTools.TypeByName("WhiteNoiseNetworkServerBehaviour"));
          global::ClothingDefinition coopMonsterClothing = (global::ClothingDefinition)serverBehaviour.GetType().GetField("coopMonsterClothing", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(serverBehaviour);
          global::TotemDefinition coopTotem = (global::TotemDefinition)serverBehaviour.GetType().GetField("coopTotem", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(serverBehaviour);
          int coopTotemSkin = (int)serverBehaviour.GetType().GetField("coopTotemSkin", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(serverBehaviour);
          // The random picks are drawn for every matching entry, even when the co-op fields leave
          // them unused.
          global::ClothingDefinition randomClothing = CharacterManager.RandomMonsterClothing(100);
          global::TotemDefinition randomTotem = CharacterManager.RandomTotem(100);
          int randomTotemColor = Milkstone.Utils.GameMath.Random.Next(randomTotem.ColorVariations);
          spawnData.GetType().GetField("clothing", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(spawnData, coopMonsterClothing ?? randomClothing);
          spawnData.GetType().GetField("totem", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(spawnData, coopTotem ?? randomTotem);
          // The skin follows the totem's source: coopTotemSkin when a co-op totem is set,
          // otherwise the random colour drawn from randomTotem.ColorVariations.
          spawnData.GetType().GetField("totemSkin", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(spawnData, coopTotem == null ? randomTotemColor : coopTotemSkin);
        }
      }
    }
  }
}
