/*
 * Rebalances creature data for ranked and competitive games. Catch and shift teleports become
 * flashes when the creature is exposed, the AI difficulty is forced to Hard, totem placement is
 * limited for bots, and after a finale teleport the bot is pointed at a survivor. CreatePerks
 * rebuilds the perk lists with retuned or replaced perks. Teleport reads the goal position and
 * survivor that StageScriptPatch.ClearGoalPrefix stores in Global.
 */
using HarmonyLib;
using Logic;
using Logic.Perks.Monster;
using Logic.Perks.Totems;
using MelonLoader;
using Milkstone.GameUtils.Mode;
using System;
using UnityEngine;

namespace Competitive
{
	public static partial class Patches
	{
		public static class MonsterDataPatch
		{
			public static bool Teleport
			(
				object[] __args,
				MonsterData __instance
			)
			{
				if (!Localizer.Ranked) { return true; }

				// The redirect is only considered while the creature is neither flashed nor losing
				// endurance. Otherwise the original teleport runs.
				if (!__instance.IsFlashed && !__instance.IsLosingEndurance)
				{
					var reason = (MonsterData.TeleportReason)__args[1];
					if (reason == MonsterData.TeleportReason.CatchOrShift)
					{
						// Any immunity or invisibility cancels the teleport outright, because
						// returning false skips the original.
						if (__instance.HasDizzyImmunity) return false;
						if (__instance.ImmuneToLight) return false;
						if (__instance.IsInvisible) return false;
						if (__instance.IsInvulnerable) return false;
						// A creature in terror stays put when it is more than 6 units from the
						// last cleared goal.
						if (__instance.IsTerror && Vector3.Distance(__instance.Controller.transform.position, Global.LastGoalPosition) > 6f) return false;
						// The creature is flashed and credited to the survivor who cleared the
						// last goal, instead of teleporting.
						__instance.StartFlashed(Global.LastSurvivor);
						return false;
					}
				}

				return true;
			}

			public static void MonsterDataPrefix()
			{
				if (StageScript.Instance.GameMode == GameModes.Competitive)
				{
					// The stage's private difficulty field is set to Hard before the creature data
					// is built.
					var field = typeof(StageScript).GetField("difficulty", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
					field.SetValue(StageScript.Instance, AIDifficulties.Hard);
				}
			}

			public static bool StartPlaceTotem(MonsterData __instance)
			{
				if (!Localizer.Ranked) { return true; }

				// Human creatures keep the original behaviour. The bool returned for bots both
				// allows placement and lets the original run.
				if (!__instance.Controller.IsBot) { return true; }
				bool canPlace = true;
				foreach (SurvivorController survivor in StageScript.Instance.Survivors)
				{
					// Any survivor within 24 units blocks placement, and so does losing endurance.
					if (Vector3.Distance(survivor.transform.position, __instance.Controller.transform.position) <= 24.0f)
					{
						canPlace = false;
					}
				}
				if (__instance.IsLosingEndurance) canPlace = false;
				return canPlace;
			}

			public static void Teleported(object[] __args)
			{
				MonsterData.TeleportReason reason = (MonsterData.TeleportReason)__args[0];

				// Shift ability teleports are ignored. Every other reason may redirect a bot
				// creature during the finale, when the local player is a survivor.
				if (reason == MonsterData.TeleportReason.ShiftAbility) return;

				if (StageScript.Instance.IsFinale && StageScript.Instance.LocalCharacter is SurvivorController && StageScript.Instance.Monster.IsBot && StageScript.Instance.Monster.Movement is MonsterBotEntityMovement movement)
				{
					try
					{
						// Despite the name, the loop keeps the living survivor closest to the
						// finale portal. For example, survivors 12 and 30 units from it leave the
						// one at 12.
						SurvivorController furthest = null;
						foreach (SurvivorController survivor in StageScript.Instance.Survivors)
						{
							if (!survivor.Data.IsAlive)
							{
								continue;
							}

							if (furthest == null)
							{
								furthest = survivor;
							}
							else
							{
								if (Vector3.Distance(survivor.transform.position, StageScript.Instance.FinalePortal.transform.position) < Vector3.Distance(furthest.transform.position, StageScript.Instance.FinalePortal.transform.position)) furthest = survivor;
							}
						}

						// The bot's private StartFollowSurvivor is invoked with that survivor.
						var startFollowSurvivor = typeof(MonsterBotEntityMovement).GetMethod("StartFollowSurvivor", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
						startFollowSurvivor.Invoke(movement, new object[] { furthest });
					}
					catch (Exception err)
					{
						Melon<Competitive>.Logger.Error(err);
					}
				}
			}

			/// <summary>
			/// Rebuilds both perk lists in competitive games, with the same classic-mode filter as
			/// the original. Some definitions have their fields changed before an instance is
			/// created, and some totem perks are replaced by newly built perks of another kind.
			/// </summary>
			public static bool CreatePerks
			(
				object[] __args,
				MonsterData __instance,
				MonsterDefinition ___characterDefinition,
				System.Collections.Generic.List<MonsterPerkInstance> ___perks,
				TotemDefinition ___totemDefinition,
				System.Collections.Generic.List<TotemPerkInstance> ___totemPerks
			)
			{
				if (StageScript.Instance.GameMode != GameModes.Competitive) { return true; }

				var classicPerks = (bool)__args[0];

				foreach (MonsterPerk perk in ___characterDefinition.Perks)
				{
					if (perk == null)
					{
						continue;
					}
					if (classicPerks && !perk.AllowInClassicMode)
					{
						continue;
					}
					IncreaseStatWhenBanished increaseStatWhenBanished = perk as IncreaseStatWhenBanished;
					if (increaseStatWhenBanished != null)
					{
						// Adaptation is capped at 20 banishments with 1.5% per step, so at most
						// 30%.
						if (increaseStatWhenBanished.Id == "Adaptation")
						{
							increaseStatWhenBanished.MaxTimes = 20;
							increaseStatWhenBanished.Multiplier = 0.015f;
						}
					}

					Logic.Perks.Silent silentPerk = perk as Logic.Perks.Silent;
					if (silentPerk != null)
					{
						silentPerk.DizzySpeedMultiplier = 1f;
					}
					// Perk definitions are changed in place before the instance is made, so the
					// new values stay on the definition object.
					___perks.Add(perk.CreateInstance(__instance));
				}
				foreach (TotemPerk totemPerk in ___totemDefinition.Perks)
				{
					if (totemPerk == null)
					{
						continue;
					}
					if (classicPerks && !totemPerk.AllowInClassicMode)
					{
						continue;
					}
					ChangeMonsterStatNearTotem changeMonsterStatNearTotem = totemPerk as ChangeMonsterStatNearTotem;
					if (changeMonsterStatNearTotem != null)
					{
						// Minion's stat change near a totem becomes a global survivor speed
						// reduction per totem placed. The continue keeps the original perk from
						// also being added.
						if (changeMonsterStatNearTotem.Id == "Minion")
						{
							ReduceSurvivorStatPerTotemsPlaced newPerk = new ReduceSurvivorStatPerTotemsPlaced();
							newPerk.Id = "Minion";
							newPerk.MaxSoftCap = 0;
							newPerk.MaxTotems = 15;
							newPerk.MultiplierPerTotem = 0.05f; // total movement speed debuff of 75%
							newPerk.MultiplierPerTotemOverMax = 0.05f;
							newPerk.Stats = new SurvivorData.BuffedStats[]
							{
						SurvivorData.BuffedStats.Speed
							};
							___totemPerks.Add(newPerk.CreateInstance(__instance));
							continue;
						}
					}
					ChangeSurvivorStatNearTotem changeSurvivorStatNearTotem = totemPerk as ChangeSurvivorStatNearTotem;
					if (changeSurvivorStatNearTotem != null)
					{
						// Maim becomes a 2% sprint reduction per totem, up to 15 totems, so 30% at
						// most.
						if (changeSurvivorStatNearTotem.Id == "Maim")
						{
							ReduceSurvivorStatPerTotemsPlaced newPerk = new ReduceSurvivorStatPerTotemsPlaced();
							newPerk.Id = "Maim";
							newPerk.MaxSoftCap = 0;
							newPerk.MaxTotems = 15;
							newPerk.MultiplierPerTotem = 0.02f;
							newPerk.MultiplierPerTotemOverMax = 0.02f;
							newPerk.Stats = new SurvivorData.BuffedStats[]
							{
						SurvivorData.BuffedStats.Sprint
							};
							___totemPerks.Add(newPerk.CreateInstance(__instance));
							continue;
						}
						if (changeSurvivorStatNearTotem.Id == "Disturbing")
						{
							ReduceSurvivorStatPerTotemsPlaced newPerk = new ReduceSurvivorStatPerTotemsPlaced();
							newPerk.Id = "Disturbing";
							newPerk.MaxSoftCap = 0;
							newPerk.MaxTotems = 15;
							newPerk.MultiplierPerTotem = 0.06f; // total anxiety gain speed debuff of 90%
							newPerk.MultiplierPerTotemOverMax = 0.06f;
							newPerk.Stats = new SurvivorData.BuffedStats[]
							{
						SurvivorData.BuffedStats.AnxietySpeedGain
							};
							___totemPerks.Add(newPerk.CreateInstance(__instance));
							continue;
						}
						if (changeSurvivorStatNearTotem.Id == "Unnerving")
						{
							// Unnerving keeps its kind but is rebuilt with a 0.7 flashlight drain
							// multiplier within 24 units.
							ChangeSurvivorStatNearTotem newPerk = new ChangeSurvivorStatNearTotem();
							newPerk.Id = "Unnerving";
							newPerk.Distance = 24f;
							newPerk.Multiplier = 0.7f;
							newPerk.Stat = SurvivorData.BuffedStats.FlashlightDrain;
							___totemPerks.Add(newPerk.CreateInstance(__instance));
							continue;
						}
					}
					IncreaseStatPerTotemsPlaced changeStatPerTotem = totemPerk as IncreaseStatPerTotemsPlaced;
					if (changeStatPerTotem != null)
					{
						// Assimilation gets 4% per totem. Every perk of this kind then uses the
						// same rate past its limit, with a soft cap of 0 and 1000 totems allowed.
						if (changeStatPerTotem.Id == "Assimilation")
						{
							changeStatPerTotem.MultiplierPerTotem = 0.04f;
						}

						changeStatPerTotem.MultiplierPerTotemOverMax = changeStatPerTotem.MultiplierPerTotem;

						changeStatPerTotem.MaxSoftCap = 0;
						changeStatPerTotem.MaxTotems = 1000;
					}
					ReduceSurvivorStatPerTotemsPlaced changeStatPerTotemReversed = totemPerk as ReduceSurvivorStatPerTotemsPlaced;
					if (changeStatPerTotemReversed != null)
					{
						changeStatPerTotemReversed.MaxSoftCap = 0;
						changeStatPerTotemReversed.MaxTotems = 1000;
						if (changeStatPerTotemReversed.Id == "Corruption")
						{
							changeStatPerTotemReversed.MultiplierPerTotem = 0.04f;
						}
						// Prostration is turned into a creature speed gain of 0.66% per totem, up
						// to 15 totems, which is about 9.9% in total.
						if (changeStatPerTotemReversed.Id == "Prostration")
						{
							IncreaseStatPerTotemsPlaced newPerk = new IncreaseStatPerTotemsPlaced();
							newPerk.Id = "Prostration";
							newPerk.MaxSoftCap = 0;
							newPerk.MaxTotems = 15;
							newPerk.MultiplierPerTotem = 0.0066f;
							newPerk.MultiplierPerTotemOverMax = 0.0066f;
							newPerk.Stat = MonsterData.BuffedStats.Speed;

							___totemPerks.Add(newPerk.CreateInstance(__instance));
							continue;
						}

						changeStatPerTotemReversed.MultiplierPerTotemOverMax = changeStatPerTotemReversed.MultiplierPerTotem;
					}
					MarkSurvivorsOnDetection mark = totemPerk as MarkSurvivorsOnDetection;
					if (mark != null)
					{
						// Telepathy marks detected survivors for 12 seconds.
						if (totemPerk.Id == "Telepathy")
						{
							mark.Duration = 12f;
						}
					}

					// Any totem perk not replaced above is added here, with whatever field changes
					// it received.
					___totemPerks.Add(totemPerk.CreateInstance(__instance));
				}

				__instance.EmitRoamingSounds = false;

				// A 1.1 multiplier buff is added to the reduced-steps horror stat.
				__instance.GetBuffedStat(MonsterData.BuffedStats.ReducedStepsHorrorMultiplier).
				AddBuff(new Milkstone.Logic.Buffs.BuffFloat(
					Milkstone.Logic.Buffs.BuffTypes.Multiplier, 1.1f));

				return false;
			}

			public static void MonsterData(MonsterData __instance)
			{
				if (StageScript.Instance.GameMode != GameModes.Competitive) { return; }

				// The maximum is lowered to 4 before MaxOut, so endurance starts full at the new
				// cap.
				__instance.Endurance.MaxValue = 4f;
				__instance.Endurance.MaxOut();
			}

			public static bool SetAutoBalanceBoost()
			{
				if (StageScript.Instance.GameMode != GameModes.Competitive) { return true; }

				return false;
			}
		}
	}
}
