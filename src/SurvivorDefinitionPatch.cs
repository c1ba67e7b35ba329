/*
 * Overrides survivor stat lookups in ranked mode. Each stat starts from the definition value and
 * then gets the per-survivor and per-clothing balance offsets. In GetStat it also gets skin
 * adjustments chosen by id ending and the clothing's boosted and nerfed stats.
 */
using HarmonyLib;
using MelonLoader;
using System;
using UnityEngine;

namespace Competitive
{
	public static partial class Patches
	{
		/// <summary>
		/// Balance is done here.
		/// </summary>
		public static class SurvivorDefinitionPatch
		{
			public static bool GetBaseStat
			(
				object[] __args,
				SurvivorDefinition __instance,
				ref SurvivorStatValues __result
			)
			{
				if (!Localizer.Ranked) { return true; }

				var stat = (SurvivorStats)__args[0];

				// A stat matched by none of the checks keeps the enum's default value, unlike
				// GetStat, which falls back to Average.
				var value = default(SurvivorStatValues);

				if (Developer.IsDeveloper && !BaseStageScript.HasInstance && stat == SurvivorStats.Bravery)
				{
					Melon<Competitive>.Logger.Msg(
						"The Investigator " + __instance.Id + " was queried."
					);
				}

				if (stat == SurvivorStats.Bravery) value = __instance.Bravery;
				if (stat == SurvivorStats.Endurance) value = __instance.Endurance;
				if (stat == SurvivorStats.Exploration) value = __instance.Exploration;
				if (stat == SurvivorStats.Flashlight) value = __instance.Flashlight;
				if (stat == SurvivorStats.Speed) value = __instance.Speed;
				if (stat == SurvivorStats.Stealth) value = __instance.Stealth;
				if (stat == SurvivorStats.Vitality) value = __instance.Vitality;

				// The offset applies only when both the survivor id and the stat have an entry.
				if (Balance.Survivors.Differences.ContainsKey(__instance.Id) && Balance.Survivors.Differences[__instance.Id].ContainsKey(stat)) value += Balance.Survivors.Differences[__instance.Id][stat];

				__result = value;

				return false;
			}

			/// <summary>
			/// Computes a survivor stat for a given clothing. For example, Stealth on a Halloween
			/// skin whose boosted stat is Stealth gets +3 and +1 on top of the base and table
			/// offsets.
			/// </summary>
			public static bool GetStat
			(
				object[] __args,
				SurvivorDefinition __instance,
				ref SurvivorStatValues __result
			)
			{
				if (!Localizer.Ranked) { return true; }

				var stat = (SurvivorStats)__args[0];
				var clothing = (SurvivorClothingDefinition)__args[1];

				if (Developer.IsDeveloper && !BaseStageScript.HasInstance && stat == SurvivorStats.Bravery)
				{
					Melon<Competitive>.Logger.Msg(
						"The Investigator " + __instance.Id + " with the clothing " + clothing.Id + " was queried."
					);
				}

				SurvivorStatValues value = stat switch
				{
					SurvivorStats.Bravery => __instance.Bravery,
					SurvivorStats.Endurance => __instance.Endurance,
					SurvivorStats.Exploration => __instance.Exploration,
					SurvivorStats.Flashlight => __instance.Flashlight,
					SurvivorStats.Speed => __instance.Speed,
					SurvivorStats.Stealth => __instance.Stealth,
					SurvivorStats.Vitality => __instance.Vitality,
					_ => SurvivorStatValues.Average
				};

				// Table offsets are added before the skin changes. The addition order does not
				// change the sum.
				if (Balance.Survivors.Differences.ContainsKey(__instance.Id) && Balance.Survivors.Differences[__instance.Id].ContainsKey(stat)) value += Balance.Survivors.Differences[__instance.Id][stat];
				if (Balance.Survivors.Clothing.Differences.ContainsKey(clothing.Id) && Balance.Survivors.Clothing.Differences[clothing.Id].ContainsKey(stat)) value += Balance.Survivors.Clothing.Differences[clothing.Id][stat];

				if (clothing.Id.EndsWith("Christmas"))
				{
					if (stat == SurvivorStats.Flashlight) value += 3;
					if (stat == SurvivorStats.Stealth) value -= 2;
					if (stat == SurvivorStats.Vitality) value += 1;
				}

				if (clothing.Id.EndsWith("Halloween"))
				{
					if (stat == SurvivorStats.Bravery) value -= 2;
					if (stat == SurvivorStats.Flashlight) value -= 2;
					if (stat == SurvivorStats.Stealth) value += 3;
					if (stat == SurvivorStats.Vitality) value -= 3;
				}

				if (clothing.Id.EndsWith("BigHead"))
				{
					if (stat == SurvivorStats.Endurance) value -= 2;
					if (stat == SurvivorStats.Exploration) value += 3;
					if (stat == SurvivorStats.Speed) value -= 1;
				}

				// The boosted and nerfed stats apply last. A clothing that boosts and nerfs the
				// same stat nets 0.
				if (clothing.BoostedStat == stat) value += 1;
				if (clothing.NerfedStat == stat) value -= 1;

				__result = value;

				return false;
			}
		}
	}
}
