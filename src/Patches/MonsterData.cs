/*
 * Harmony patches on the monster's data that reshape its behaviour. In ranked mode they change
 * flare-gun stuns, limit when bots may place totems and send bots back onto a chase after finale
 * teleports. In the WeekendStory mode they fix the difficulty, rebuild the monster's perk and
 * totem lists with changed numbers, set a fixed endurance and turn off auto-balance. Flare-gun
 * handling relies on Global.LastGoalPosition and Global.LastSurvivor, which the goal-clearing
 * patch fills in. Bool-returning methods follow Harmony's prefix rule, where false skips the
 * game's method.
 */
using HarmonyLib;
using Logic.Perks.Totems;
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Competitive.Patches
{
    public static class MonsterData
    {
        /// <summary>
        /// Replaces a flare-gun teleport with a stun when the monster is neither flashed nor losing
        /// endurance. Any other reason or state runs the game's teleport as usual.
        /// </summary>
        public static bool Teleport(object[] __args, global::MonsterData __instance)
        {
            if (!Localizer.Competitive) return true;
            if (!__instance.IsFlashed && !__instance.IsLosingEndurance)
            {
                global::MonsterData.TeleportReason teleportReason = (global::MonsterData.TeleportReason)__args[1];
                if (teleportReason == global::MonsterData.TeleportReason.FlareGun)
                {
                    // Any immunity, invisibility or invulnerability cancels the flare entirely: no
                    // teleport and no stun.
                    if (__instance.HasDizzyImmunity) return false;
                    if (__instance.ImmuneToLight) return false;
                    if (__instance.IsInvisible) return false;
                    if (__instance.IsInvulnerable) return false;
                    // In Terror, the flare only works if the monster is within 6 units of the last
                    // cleared goal.
                    if (__instance.IsTerror && Vector3.Distance(__instance.Controller.transform.position, Global.LastGoalPosition) > 6.0f) return false;
                    // The stun is credited to the survivor who last cleared a goal.
                    __instance.StartFlashed(Global.LastSurvivor);
                    return false;
                }
            }
            return true;
        }

        public static void MonsterDataPrefix()
        {
            // Forces the stage's private difficulty field to Normal for WeekendStory games.
            if (global::StageScript.Instance.GameMode != GameModes.WeekendStory) return;
            FieldInfo fieldInfo = typeof(global::StageScript).GetField("difficulty", BindingFlags.NonPublic | BindingFlags.Instance);
            fieldInfo.SetValue(global::StageScript.Instance, AIDifficulties.Normal);
        }

        /// <summary>
        /// In ranked mode, a bot monster may not place a totem while any survivor is within 24
        /// units or while it is losing endurance. Human monsters are unaffected.
        /// </summary>
        public static bool StartPlaceTotem(global::MonsterData __instance)
        {
            if (!Localizer.Competitive) return true;
            if (!__instance.Controller.IsBot) return true;
            bool result = true;
            foreach (global::SurvivorController survivor in global::StageScript.Instance.Survivors)
            {
                if (Vector3.Distance(survivor.transform.position, __instance.Controller.transform.position) <= 24.0f)
                {
                    result = false;
                }
            }
            if (__instance.IsLosingEndurance) result = false;
            return result;
        }

        /// <summary>
        /// After a finale teleport, for any reason other than a plain Teleport, a bot monster is
        /// pointed at the living survivor nearest the finale portal. This happens only when the
        /// local player is a survivor.
        /// </summary>
        public static void Teleported(object[] __args)
        {
            global::MonsterData.TeleportReason reason = (global::MonsterData.TeleportReason)__args[0];
            if (reason == global::MonsterData.TeleportReason.Teleport) return;
            if (!global::StageScript.Instance.IsFinale) return;
            if (!(global::StageScript.Instance.LocalCharacter is global::SurvivorController)) return;
            if (!global::StageScript.Instance.Monster.IsBot) return;
            global::MonsterBotEntityMovement movement = global::StageScript.Instance.Monster.Movement as global::MonsterBotEntityMovement;
            if (!ReferenceEquals(movement, null))
            {
                try
                {
                    global::SurvivorController target = null;
                    foreach (global::SurvivorController survivor in global::StageScript.Instance.Survivors)
                    {
                        if (!survivor.Data.IsAlive) continue;
                        // The first living survivor seeds the search, and each later one replaces
                        // it only if it is strictly closer to the portal.
                        if (target == null)
                        {
                            target = survivor;
                            continue;
                        }
                        if (Vector3.Distance(survivor.transform.position, global::StageScript.Instance.FinalePortal.transform.position) < Vector3.Distance(target.transform.position, global::StageScript.Instance.FinalePortal.transform.position))
                            target = survivor;
                    }
                    // The private StartFollowSurvivor is invoked through reflection, and any
                    // failure is logged rather than thrown.
                    MethodInfo StartFollowSurvivor = typeof(global::MonsterBotEntityMovement).GetMethod("StartFollowSurvivor", BindingFlags.NonPublic | BindingFlags.Instance);
                    StartFollowSurvivor.Invoke(movement, new object[] { target });
                }
                catch (Exception e)
                {
                    Competitive.Instance.LoggerInstance.Error(e);
                }
            }
        }

        /// <summary>
        /// Rebuilds the perk lists for WeekendStory and skips the game's version. Null perks and
        /// perks not allowed in classic mode (__args[0]) are dropped, as the rest of the list is
        /// filled in.
        /// </summary>
        public static bool CreatePerks(object[] __args, global::MonsterData __instance, global::MonsterDefinition ___characterDefinition,
            List<MonsterPerkInstance> ___perks, TotemDefinition ___totemDefinition, List<TotemPerkInstance> ___totemPerks)
        {
            if (global::StageScript.Instance.GameMode != GameModes.WeekendStory) return true;
            bool beClassic = (bool)__args[0];
            foreach (MonsterPerk monsterPerk in ___characterDefinition.Perks)
            {
                if (monsterPerk == null)
                {
                    continue;
                }
                if (beClassic && !monsterPerk.AllowInClassicMode)
                {
                    continue;
                }
                // Adaptation gets a cap of 20 activations at 0.015 each.
                if (monsterPerk is Logic.Perks.Monster.IncreaseStatWhenBanished instance)
                {
                    if (instance.Id == "Adaptation")
                    {
                        instance.MaxTimes = 20;
                        instance.Multiplier = 0.015f;
                    }
                }
                // Silent no longer changes dizzy speed, since the multiplier is 1.
                if (monsterPerk is Logic.Perks.Silent silent)
                {
                    silent.DizzySpeedMultiplier = 1f;

                }
                ___perks.Add(monsterPerk.CreateInstance(__instance));
            }
            foreach (TotemPerk totemPerk in ___totemDefinition.Perks)
            {
                if (totemPerk == null)
                {
                    continue;
                }
                if (beClassic && !totemPerk.AllowInClassicMode)
                {
                    continue;
                }
                if (totemPerk is Logic.Perks.Totems.ChangeMonsterStatNearTotem instance)
                {
                    // Minion is replaced by a per-totem movement-speed reduction on survivors:
                    // 0.05 per totem, up to 15 totems with no soft cap. The continue keeps the
                    // original perk out of the list.
                    if (instance.Id == "Minion")
                    {
                        var iAsA = new Logic.Perks.Totems.ReduceSurvivorStatPerTotemsPlaced
                        {
                            Id = "Minion",
                            MaxSoftCap = 0,
                            MaxTotems = 15,
                            MultiplierPerTotem = 0.05f,
                            MultiplierPerTotemOverMax = 0.05f,
                            Stats = new global::SurvivorData.BuffedStats[]
                                {
                                    global::SurvivorData.BuffedStats.MovementSpeed
                                }
                        };
                        ___totemPerks.Add(iAsA.CreateInstance(__instance));
                        continue;
                    }
                }
                if (totemPerk is Logic.Perks.Totems.ChangeSurvivorStatNearTotem nearTotem)
                {
                    // Maim, Disturbing and Unnerving are swapped for new perk objects. Maim
                    // reduces Strength by 0.02 per totem and Disturbing reduces Resistance by 0.06
                    // per totem, both up to 15 totems. Unnerving becomes a 0.7 StressRemoval
                    // multiplier within 24 units of a totem.
                    if (nearTotem.Id == "Maim")
                    {
                        var iAsA = new Logic.Perks.Totems.ReduceSurvivorStatPerTotemsPlaced
                        {
                            Id = "Maim",
                            MaxSoftCap = 0,
                            MaxTotems = 15,
                            MultiplierPerTotem = 0.02f,
                            MultiplierPerTotemOverMax = 0.02f,
                            Stats = new global::SurvivorData.BuffedStats[]
                                {
                                    global::SurvivorData.BuffedStats.Strength
                                }
                        };
                        ___totemPerks.Add(iAsA.CreateInstance(__instance));
                        continue;
                    }
                    else if (nearTotem.Id == "Disturbing")
                    {
                        var iAsA = new Logic.Perks.Totems.ReduceSurvivorStatPerTotemsPlaced
                        {
                            Id = "Disturbing",
                            MaxSoftCap = 0,
                            MaxTotems = 15,
                            MultiplierPerTotem = 0.06f,
                            MultiplierPerTotemOverMax = 0.06f,
                            Stats = new global::SurvivorData.BuffedStats[]
                                {
                                    global::SurvivorData.BuffedStats.Resistance
                                }
                        };
                        ___totemPerks.Add(iAsA.CreateInstance(__instance));
                        continue;
                    }
                    else if (nearTotem.Id == "Unnerving")
                    {
                        var iAsA = new Logic.Perks.Totems.ChangeSurvivorStatNearTotem
                        {
                            Id = "Unnerving",
                            Distance = 24.0f,
                            Multiplier = 0.7f,
                            Stat = global::SurvivorData.BuffedStats.StressRemoval
                        };
                        ___totemPerks.Add(iAsA.CreateInstance(__instance));
                        continue;
                    }
                }
                // Per-totem monster buffs lose their soft cap and get a 1000-totem limit, and the
                // rate past the maximum equals the normal rate. Assimilation's rate is set to 0.04
                // first, so its over-max rate copies 0.04.
                if (totemPerk is Logic.Perks.Totems.IncreaseStatPerTotemsPlaced increasePerTotem)
                {
                    if (increasePerTotem.Id == "Assimilation")
                    {
                        increasePerTotem.MultiplierPerTotem = 0.04f;
                    }
                    increasePerTotem.MultiplierPerTotemOverMax = increasePerTotem.MultiplierPerTotem;
                    increasePerTotem.MaxSoftCap = 0;
                    increasePerTotem.MaxTotems = 1000;
                }
                // Survivor debuffs get the same uncapped treatment, and Corruption's rate becomes
                // 0.04. Prostration is instead swapped for an Instinct buff on the monster of
                // 0.0066 per totem, up to 15 totems.
                if (totemPerk is Logic.Perks.Totems.ReduceSurvivorStatPerTotemsPlaced reducePerTotem)
                {
                    reducePerTotem.MaxSoftCap = 0;
                    reducePerTotem.MaxTotems = 1000;
                    if (reducePerTotem.Id == "Corruption")
                    {
                        reducePerTotem.MultiplierPerTotem = 0.04f;
                    }
                    if (reducePerTotem.Id == "Prostration")
                    {
                        var iAsA = new Logic.Perks.Totems.IncreaseStatPerTotemsPlaced
                        {
                            Id = "Prostration",
                            MaxSoftCap = 0,
                            MaxTotems = 15,
                            MultiplierPerTotem = 0.0066f,
                            MultiplierPerTotemOverMax = 0.0066f,
                            Stat = global::MonsterData.BuffedStats.Instinct
                        };
                        ___totemPerks.Add(iAsA.CreateInstance(__instance));
                        continue;
                    }
                    // Copied after the Corruption change, so Corruption's over-max rate is also
                    // 0.04.
                    reducePerTotem.MultiplierPerTotemOverMax = reducePerTotem.MultiplierPerTotem;
                }
                if (totemPerk is Logic.Perks.Totems.MarkSurvivorsOnDetection markOnDetection)
                {
                    if (totemPerk.Id == "Telepathy")
                    {
                        markOnDetection.Duration = 12.0f;
                    }
                }
                ___totemPerks.Add(totemPerk.CreateInstance(__instance));
            }

            // Roaming sounds are turned off, and a 1.1 multiplier buff is added to the totem
            // cooldown stat.
            __instance.EmitRoamingSounds = false;
            __instance.GetBuffedStat(global::MonsterData.BuffedStats.TotemCooldownMultiplier).AddBuff(new Milkstone.Logic.Buffs.BuffFloat(Milkstone.Logic.Buffs.BuffTypes.Multiplier, 1.1f));
            return false;
        }

        /// <summary>
        /// In WeekendStory, the monster's endurance maximum is set to 4 and the bar starts full.
        /// </summary>
        public static void Constructor(global::MonsterData __instance)
        {
            if (global::StageScript.Instance.GameMode != GameModes.WeekendStory) return;
            __instance.Endurance.MaxValue = 4;
            __instance.Endurance.MaxOut();
        }

        /// <summary>
        /// Skips the game's auto-balance boost in WeekendStory games.
        /// </summary>
        public static bool SetAutoBalanceBoost()
        {
            if (global::StageScript.Instance.GameMode != GameModes.WeekendStory) return true;
            return false;
        }
    }
}
