/*
 * Overrides creature stat lookups in ranked mode. Each stat starts from the definition value, then
 * skins with certain id endings, the per-creature and per-clothing balance tables, and the
 * clothing's boosted and nerfed stats adjust it in that order.
 */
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
		public static class MonsterDefinitionPatch
		{
			public static bool GetBaseStat
			(
				object[] __args,
				MonsterDefinition __instance,
				ref SurvivorStatValues __result
			)
			{
				if (!Localizer.Ranked) { return true; }

				var stat = (MonsterStats)__args[0];

				if (Developer.IsDeveloper && !BaseStageScript.HasInstance && stat == MonsterStats.Horror)
				{
					Melon<Competitive>.Logger.Msg(
						"The Creature " + __instance.Id + " was queried."
					);
				}

				// In the base lookup, an unlisted stat reads as Average. In GetStat below it reads
				// as Horror.
				SurvivorStatValues value = stat switch
				{
					MonsterStats.Totems => __instance.Totems,
					MonsterStats.Speed => __instance.Speed,
					MonsterStats.Instinct => __instance.Instinct,
					MonsterStats.Resistance => __instance.Resistance,
					MonsterStats.Power => __instance.Power,
					MonsterStats.Strength => __instance.Strength,
					MonsterStats.Horror => __instance.Horror,
					_ => SurvivorStatValues.Average
				};

				// The per-creature offset applies only when both the creature id and the stat have
				// an entry.
				if (Balance.Monsters.Differences.ContainsKey(__instance.Id) && Balance.Monsters.Differences[__instance.Id].ContainsKey(stat)) value += Balance.Monsters.Differences[__instance.Id][stat];

				__result = value;

				return false;
			}

			/// <summary>
			/// Computes a creature stat for a given clothing. For example, Power on an Easter skin
			/// whose boosted stat is Power ends up at base + 2 + 1, plus any table offsets.
			/// </summary>
			public static bool GetStat
			(
				object[] __args,
				MonsterDefinition __instance,
				ref SurvivorStatValues __result
			)
			{
				if (!Localizer.Ranked) { return true; }

				var stat = (MonsterStats)__args[0];
				var clothing = (MonsterClothingDefinition)__args[1];

				// Every call logs each of the creature's perks, not just calls made by developers.
				foreach (MonsterPerk perk in __instance.Perks)
				{
					Melon<Competitive>.Logger.Msg($"{perk.GetType()} {perk.Id}");
				}

				if (Developer.IsDeveloper && !BaseStageScript.HasInstance && stat == MonsterStats.Horror)
				{
					Melon<Competitive>.Logger.Msg(
						"The Creature " + __instance.Id + " with the clothing " + clothing.Id + " was queried."
					);
				}

				SurvivorStatValues value = stat switch
				{
					MonsterStats.Totems => __instance.Totems,
					MonsterStats.Speed => __instance.Speed,
					MonsterStats.Instinct => __instance.Instinct,
					MonsterStats.Resistance => __instance.Resistance,
					MonsterStats.Power => __instance.Power,
					MonsterStats.Strength => __instance.Strength,
					_ => __instance.Horror
				};

				// The suffix checks are independent ifs, so an id ending in one suffix gets only
				// that set of changes.
				if (clothing.Id.EndsWith("Christmas"))
				{
					if (stat == MonsterStats.Horror) value -= 2;
					if (stat == MonsterStats.Totems) value += 2;
					if (stat == MonsterStats.Strength) value -= 1;
				}

				if (clothing.Id.EndsWith("Easter"))
				{
					if (stat == MonsterStats.Horror) value -= 1;
					if (stat == MonsterStats.Power) value += 2;
					if (stat == MonsterStats.Resistance) value -= 1;
					if (stat == MonsterStats.Strength) value -= 1;
				}

				if (clothing.Id.EndsWith("BigHead"))
				{
					if (stat == MonsterStats.Horror) value -= 1;
					if (stat == MonsterStats.Instinct) value += 2;
					if (stat == MonsterStats.Speed) value -= 1;
					if (stat == MonsterStats.Totems) value -= 1;
				}

				if (Balance.Monsters.Differences.ContainsKey(__instance.Id) && Balance.Monsters.Differences[__instance.Id].ContainsKey(stat)) value += Balance.Monsters.Differences[__instance.Id][stat];
				if (Balance.Monsters.Clothing.Differences.ContainsKey(clothing.Id) && Balance.Monsters.Clothing.Differences[clothing.Id].ContainsKey(stat)) value += Balance.Monsters.Clothing.Differences[clothing.Id][stat];

				// The clothing's boosted and nerfed stats apply last. A clothing that boosts and
				// nerfs the same stat nets 0.
				if (clothing.BoostedStat == stat) value += 1;
				if (clothing.NerfedStat == stat) value -= 1;

				__result = value;

				return false;
			}
		}
	}
}
