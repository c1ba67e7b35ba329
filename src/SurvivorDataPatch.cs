/*
 * Adjusts survivor data for ranked and competitive play. Catches are counted into the shared
 * per-survivor list, ability intervals are recomputed, one consumable use has its effect changed
 * through a prefix and postfix pair, and perks are rebuilt with some excluded or retuned.
 */
using MelonLoader;
using HarmonyLib;
using System;
using System.Collections.Generic;

namespace Competitive
{
	public static partial class Patches
	{
		public static class SurvivorDataPatch
		{
			/// <summary>
			/// Counts a catch for this survivor at its position in the stage's survivor list. The
			/// count stops at 2, so a third catch still reads 2.
			/// </summary>
			public static void Catch(SurvivorData __instance)
			{
				if (__instance.CanBeCaught)
				{
					for (int i = 0; i < StageScript.Instance.Survivors.Count; i++)
					{
						if (StageScript.Instance.Survivors[i] == __instance.Controller)
						{
							Global.Catches[i]++;
							if (Global.Catches[i] > 2) Global.Catches[i] = 2;
							break;
						}
					}
				}
			}

			public static void Constructor(SurvivorData __instance)
			{
				if (!Localizer.Ranked) { return; }

				if (Developer.IsDeveloper)
				{
					// Developers get a 5× turn speed multiplier buff.
					__instance.TurnSpeed.AddBuff(
							new Milkstone.Logic.Buffs.BuffFloat(
								Milkstone.Logic.Buffs.BuffTypes.Multiplier, 5.0f
							)
						);
				}
			}

			public static bool get_CompassUseInterval(SurvivorData __instance, ref float __result)
			{
				if (StageScript.Instance.GameMode != GameModes.Competitive) { return true; }

				float expectedCompasses = 60f;
				// The interval is 30 divided by Exploration. For example, Exploration 3 gives 10
				// seconds, and ghosts always wait 60.
				float calculated = 30f / (float)__instance.Exploration;

				__result = __instance.IsGhost ? expectedCompasses : calculated;

				return false;
			}

			public static bool get_GhostLightInterval(SurvivorData __instance, ref float __result)
			{
				if (StageScript.Instance.GameMode != GameModes.Competitive) { return true; }

				// For human survivors the count drops by one per bot. With 4 starting survivors
				// and 2 bots, a human gets 2 × 20 = 40, while a bot gets 4 × 20 = 80.
				int count = StageScript.Instance.InitialSurvivorCount;

				if (!__instance.Controller.IsBot)
				{
					foreach (SurvivorController survivor in StageScript.Instance.Survivors)
					{
						if (survivor.IsBot) count--;
					}
				}

				__result = count * 20f;

				return false;
			}

			public static bool get_LightstickInterval(SurvivorData __instance, ref float __result)
			{
				if (StageScript.Instance.GameMode != GameModes.Competitive) { return true; }

				int count = 0;
				float output;

				// Bots count every living survivor, while humans count only living humans. For
				// example, 3 living humans and a FlashlightBattery of 2 give 3 × 20 / 2 = 30.
				foreach (SurvivorController survivor in StageScript.Instance.Survivors)
				{
					if (__instance.Controller.IsBot)
					{
						count += (survivor.Data.IsAlive ? 1 : 0);
					}
					else
					{
						if (survivor.IsBot)
						{
							continue;
						}
						else
						{
							count += (survivor.Data.IsAlive ? 1 : 0);
						}
					}
				}

				output = (count * 20f) / __instance.FlashlightBattery;

				__result = output;

				return false;
			}

			public static bool get_ShoutInterval(ref float __result, bool ___shoutPenalty)
			{
				if (StageScript.Instance.GameMode != GameModes.Competitive) { return true; }

				// A shout penalty raises the interval from 10 to 60.
				__result = ___shoutPenalty ? 60f : 10f;

				return false;
			}

			public static bool UsedConsumibleItemPrefix
			(
				object[] __args,
				SurvivorData __instance,
				ref Milkstone.Logic.Buffs.BuffedFloat __state
			)
			{
				if (StageScript.Instance.GameMode != GameModes.Competitive) { return true; }

				ConsumibleItems consumibleItem1 = (ConsumibleItems)__args[0];

				// Only the consumable whose enum value is 0 is changed. Every other item goes
				// straight to the original.
				if (consumibleItem1 != 0) { return true; }

				// Effectiveness above 1 is put in __state and replaced with 0 for the original
				// call. The postfix puts it back afterwards.
				if (__instance.ConsumibleItemEffectiveness.Value > 1f)
				{
					__state = __instance.ConsumibleItemEffectiveness;
					__instance.ConsumibleItemEffectiveness = new Milkstone.Logic.Buffs.BuffedFloat(0.0f);
				}

				if (!__instance.Lives.IsMaxedOut)
				{
					// A survivor who is not at full lives has the maximum lowered to the current
					// value, so the item cannot restore lost lives above that.
					__instance.Lives.MaxValue = __instance.Lives.Value;
				}

				return true;
			}

			public static void UsedConsumibleItemPostfix(SurvivorData __instance, Milkstone.Logic.Buffs.BuffedFloat __state)
			{
				if (StageScript.Instance.GameMode != GameModes.Competitive) { return; }

				// A null state means effectiveness was not swapped, so there is nothing to
				// restore.
				if (__state == null) { return; }

				__instance.ConsumibleItemEffectiveness = __state;
			}

			public static bool CreatePerks
			(
				object[] __args,
				SurvivorData __instance,
				SurvivorDefinition ___characterDefinition,
				List<SurvivorPerkInstance> ___perks
			)
			{
				if (StageScript.Instance.GameMode != GameModes.Competitive) { return true; }

				var classicPerks = (bool)__args[0];

				foreach (SurvivorPerk perk in ___characterDefinition.Perks)
				{
					// BigBoy and Elder are left out, as in the ranked gallery, along with nulls
					// and perks not allowed in classic mode when classic perks are on.
					if (perk == null || classicPerks && !perk.AllowInClassicMode || perk.Id == "BigBoy" || perk.Id == "Elder")
					{
						continue;
					}

					if (perk is Logic.Perks.Agility agility) 
					{ 
						agility.Multiplier = 1.2f;
					}

					Type SurvivorStatModifierType = AccessTools.TypeByName("Logic.Perks.SurvivorStatModifier");

					var SurvivorStatModifierId = SurvivorStatModifierType.GetField("Id");
					var SurvivorStatModifierMultiplier = SurvivorStatModifierType.GetField("Multiplier");

					// Only the exact stat modifier type is checked, found by name, and its Deaf
					// perk is set to a 0.7 multiplier.
					if (perk.GetType() == SurvivorStatModifierType)
					{
						if ((string)SurvivorStatModifierId.GetValue(perk) == "Deaf")
						{
							SurvivorStatModifierMultiplier.SetValue(perk, 0.7f);
						}
					}

					___perks.Add(perk.CreateInstance(__instance));
				}

				return false;
			}

			public static bool SetAutoBalanceBoost()
			{
				if (StageScript.Instance.GameMode != GameModes.Competitive) { return true; }

				return false;
			}
		}
	}
}
