/*
 * Patches monster setup in three ways: a constructor prefix forces bot difficulty to Nightmare, a
 * CreatePerks prefix rebuilds the perk lists, and a SetAutoBalanceBoost prefix skips that method.
 * CreatePerks takes over only in CLASSIC game mode. There it copies monster perks as they are and
 * swaps or retunes totem perks by Id and class. Results go straight into the instance's private
 * lists, and the original is skipped.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using System.Linq;

using HarmonyLib;

using Logic.Perks.Totems;

namespace Competitive.Prefixes
{
  public static class MonsterData
  {
    /// <summary>
    /// Runs before the constructor body each time a MonsterData is built, and needs
    /// StageScript.Instance to exist already.
    /// </summary>
    public static void Constructor(global::MonsterData __instance)
    {
      if (Localizer.Competitive)
      {
        typeof(global::StageScript).GetField("difficulty", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(global::StageScript.Instance, AIDifficulties.Nightmare);
      }
    }

    /// <summary>
    /// __args[0] is the original's first argument, the classic flag. The ___ parameters are the
    /// instance's private fields, so adding to ___perks and ___totemPerks fills the instance's own
    /// lists.
    /// </summary>
    public static bool CreatePerks(object[] __args, global::MonsterData __instance, MonsterDefinition ___characterDefinition, List<MonsterPerkInstance> ___perks, TotemDefinition ___totemDefinition, List<TotemPerkInstance> ___totemPerks)
    {
      // Game mode and the flag are separate tests. The mode decides whether this rebuild runs at
      // all, and the flag then only filters perks by AllowInClassicMode.
      if (global::StageScript.Instance.GameMode != GameModes.CLASSIC)
      {
        return true;
      }
      bool isClassicMode = (bool)__args[0];
      foreach (MonsterPerk monsterPerk in ___characterDefinition.Perks)
      {
        // A perk is kept when it is non-null and either the flag is false or the perk allows
        // classic mode. The same rule filters the totem perks below.
        if (monsterPerk != null && (!isClassicMode || monsterPerk.AllowInClassicMode))
        {
          ___perks.Add(monsterPerk.CreateInstance(__instance));
        }
      }
      // The retuned class is copied first, so the shared definition keeps its own values.
      foreach (TotemPerk totemPerk in ___totemDefinition.Perks.Select(p => p is ReduceSurvivorStatPerTotemsPlaced ? UnityEngine.Object.Instantiate(p) : p))
      {
        if (totemPerk != null && (!isClassicMode || totemPerk.AllowInClassicMode))
        {
          // Nightmare becomes a per-totem MovementSpeed gain of 0.02 per totem, with both caps at
          // 1000.
          if (totemPerk.Id == "Nightmare")
          {
            ___totemPerks.Add(
              new IncreaseStatPerTotemsPlaced
              {
                Id = "Nightmare",
                MaxSoftCap = 1000,
                MaxTotems = 1000,
                MultiplierPerTotem = 0.02f,
                MultiplierPerTotemOverMax = 0f,
                Stat = global::MonsterData.BuffedStats.MovementSpeed
              }.CreateInstance(__instance)
            );
            continue;
          }
          // Withering is rebuilt as a ChangeSurvivorStatNearTotem on survivor Speed, with
          // Multiplier 0.8 and Distance 16.
          if (totemPerk.Id == "Withering")
          {
            ___totemPerks.Add(
              new ChangeSurvivorStatNearTotem
              {
                Id = "Withering",
                Distance = 16f,
                Multiplier = 0.8f,
                Stat = global::SurvivorData.BuffedStats.Speed
              }.CreateInstance(__instance)
            );
            continue;
          }
          // From here, only the first matching branch runs. Each test needs both the class and the
          // Id, so a perk with a listed Id but another class falls through to later branches and,
          // failing all of them, to the default add at the end.
          if (totemPerk is ChangeMonsterStatNearTotem && totemPerk.Id == "Minion")
          {
            ___totemPerks.Add(
              new IncreaseStatPerTotemsPlaced
              {
                Id = "Minion",
                MaxSoftCap = 1000,
                MaxTotems = 1000,
                MultiplierPerTotem = 0.1f,
                MultiplierPerTotemOverMax = 0f,
                Stat = global::MonsterData.BuffedStats.Invisibility,
              }.CreateInstance(__instance)
            );
          }
          else
          {
            if (totemPerk is ChangeSurvivorStatNearTotem && totemPerk.Id == "Maim")
            {
              // Maim, Disturbing and Unnerving change from proximity perks to per-totem ones.
              // Disturbing caps at 15 totems and Unnerving at 20, and Unnerving uses a negative
              // 0.02 per totem on TerrorSpeedBonus.
              ___totemPerks.Add(
                new ReduceSurvivorStatPerTotemsPlaced
                {
                  Id = "Maim",
                  MaxSoftCap = 1000,
                  MaxTotems = 1000,
                  MultiplierPerTotem = 0.025f,
                  MultiplierPerTotemOverMax = 0f,
                  Stats = new global::SurvivorData.BuffedStats[] { global::SurvivorData.BuffedStats.PowerCharge }
                }.CreateInstance(__instance)
              );
            }
            else
            {
              if (totemPerk is ChangeSurvivorStatNearTotem && totemPerk.Id == "Disturbing")
              {
                ___totemPerks.Add(
                  new ReduceSurvivorStatPerTotemsPlaced
                  {
                    Id = "Disturbing",
                    MaxSoftCap = 15,
                    MaxTotems = 15,
                    MultiplierPerTotem = 0.06f,
                    MultiplierPerTotemOverMax = 0f,
                    Stats = new global::SurvivorData.BuffedStats[] { global::SurvivorData.BuffedStats.NoisePenalty }
                  }.CreateInstance(__instance)
                );
              }
              else
              {
                if (totemPerk is ChangeSurvivorStatNearTotem && totemPerk.Id == "Unnerving")
                {
                  ___totemPerks.Add(
                    new IncreaseStatPerTotemsPlaced
                    {
                      Id = "Unnerving",
                      MaxSoftCap = 20,
                      MaxTotems = 20,
                      MultiplierPerTotem = -0.02f,
                      MultiplierPerTotemOverMax = 0f,
                      Stat = global::MonsterData.BuffedStats.TerrorSpeedBonus
                    }.CreateInstance(__instance)
                  );
                }
                else
                {
                  if (totemPerk is IncreaseStatPerTotemsPlaced && totemPerk.Id == "Assimilation")
                  {
                    // Assimilation goes the other way, from per-totem to a proximity perk on
                    // PowerUsedPerSkullMultiplier, with Multiplier 1.3 and Distance 16.
                    ___totemPerks.Add(
                      new ChangeMonsterStatNearTotem
                      {
                        Id = "Assimilation",
                        Distance = 16f,
                        Multiplier = 1.3f,
                        Stat = global::MonsterData.BuffedStats.PowerUsedPerSkullMultiplier
                      }.CreateInstance(__instance)
                    );
                  }
                  else
                  {
                    // The caps are written onto this call's copy of the perk. Any other perk
                    // of this class keeps its own multiplier but gets MultiplierPerTotemOverMax
                    // set equal to MultiplierPerTotem, then reaches the default add below.
                    if (totemPerk is ReduceSurvivorStatPerTotemsPlaced)
                    {
                      ((ReduceSurvivorStatPerTotemsPlaced)totemPerk).MaxSoftCap = 1000;
                      ((ReduceSurvivorStatPerTotemsPlaced)totemPerk).MaxTotems = 1000;
                      if (totemPerk.Id == "Corruption")
                      {
                        ___totemPerks.Add(
                          new ReduceSurvivorStatPerTotemsPlaced
                          {
                            Id = "Corruption",
                            MaxSoftCap = 20,
                            MaxTotems = 20,
                            MultiplierPerTotem = 0.025f,
                            MultiplierPerTotemOverMax = 0f,
                            Stats = new global::SurvivorData.BuffedStats[] { global::SurvivorData.BuffedStats.NoiseMadnessRecovery }
                          }.CreateInstance(__instance)
                        );
                        // The continue skips the Telepathy test and the default add, so only the
                        // rebuilt Corruption instance is kept.
                        continue;
                      }
                      else
                      {
                        if (totemPerk.Id == "Prostration")
                        {
                          ___totemPerks.Add(
                            new IncreaseStatPerTotemsPlaced
                            {
                              Id = "Prostration",
                              MaxSoftCap = 20,
                              MaxTotems = 20,
                              MultiplierPerTotem = 0.01f,
                              MultiplierPerTotemOverMax = 0f,
                              Stat = global::MonsterData.BuffedStats.PowerBarRestorePerSkullMultiplier
                            }.CreateInstance(__instance)
                          );
                          // Prostration likewise keeps only its replacement, a per-totem
                          // PowerBarRestorePerSkullMultiplier gain capped at 20.
                          continue;
                        }
                        else
                        {
                          ((ReduceSurvivorStatPerTotemsPlaced)totemPerk).MultiplierPerTotemOverMax = ((ReduceSurvivorStatPerTotemsPlaced)totemPerk).MultiplierPerTotem;
                        }
                      }
                    }
                    // Telepathy is swapped from MarkSurvivorsOnDetection to a per-totem SightRange
                    // reduction of 0.02 per totem, with both caps at 1000.
                    if (totemPerk is MarkSurvivorsOnDetection && totemPerk.Id == "Telepathy")
                    {
                      ___totemPerks.Add(
                        new ReduceSurvivorStatPerTotemsPlaced
                        {
                          Id = "Telepathy",
                          MaxSoftCap = 1000,
                          MaxTotems = 1000,
                          MultiplierPerTotem = 0.02f,
                          MultiplierPerTotemOverMax = 0f,
                          Stats = new global::SurvivorData.BuffedStats[] { global::SurvivorData.BuffedStats.SightRange }
                        }.CreateInstance(__instance)
                      );
                    }
                    else
                    {
                      // Perks matching none of the chain's branches are instanced from their own
                      // definition, including the retuned ReduceSurvivorStatPerTotemsPlaced ones.
                      ___totemPerks.Add(totemPerk.CreateInstance(__instance));
                    }
                  }
                }
              }
            }
          }
        }
      }
      // Returning false skips the original CreatePerks, so the original adds nothing to either
      // list.
      return false;
    }

    /// <summary>
    /// The constructor is looked up by its exact parameter types, and CreatePerks as a non-public
    /// instance method. Each patch gets Plugin.Finalizer as its finalizer.
    /// </summary>
    public static void Harmonize(Harmony Patcher)
    {
      Patcher.Patch(
        typeof(global::MonsterData).GetConstructor(new Type[] { typeof(MonsterController), typeof(MonsterClothingDefinition), typeof(TotemDefinition) }),
        new HarmonyMethod(typeof(MonsterData).GetMethod("Constructor")), null, null,
        new HarmonyMethod(typeof(Plugin).GetMethod("Finalizer")));

      Patcher.Patch(
        typeof(global::MonsterData).GetMethod("CreatePerks", BindingFlags.Instance | BindingFlags.NonPublic),
        new HarmonyMethod(typeof(MonsterData).GetMethod("CreatePerks")), null, null,
        new HarmonyMethod(typeof(Plugin).GetMethod("Finalizer")));

      Patcher.Patch(
        typeof(global::MonsterData).GetMethod("SetAutoBalanceBoost"),
        new HarmonyMethod(typeof(MonsterData).GetMethod("SetAutoBalanceBoost")), null, null,
        new HarmonyMethod(typeof(Plugin).GetMethod("Finalizer")));
    }

    /// <summary>
    /// Harmony lets a prefix take none of the original's arguments, so this one needs no
    /// parameters.
    /// </summary>
    public static bool SetAutoBalanceBoost() // disable auto balance boost entirely
    {
      return false;
    }

    public static bool UsedPower(Action<bool> ___OnSetLightSpeedUp, Action<MonsterPowerIndices, MonsterPowers> ___OnUsePower, MonsterDefinition ___characterDefinition, ref bool ___lightSpeedUp, global::MonsterData __instance, MonsterPowerIndices __0)
    {
      MonsterPowers power = ___characterDefinition.GetPower(__0);

      if (power != MonsterPowers.LIGHT_SPEED)
      {
        return true;
      }

      __instance.GetType().GetMethod("Standard", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(__instance, new object[] { });

      if (!(bool)__instance.GetType().GetMethod("IsPowerUsable", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(__instance, new object[] { power }))
      {
        return false;
      }
      ___lightSpeedUp = true;

      if (___OnSetLightSpeedUp != null)
      {
        ___OnSetLightSpeedUp(true);
      }
      if (___OnUsePower != null)
      {
        ___OnUsePower(__0, power);
      }
      return false;
    }
  }
}
