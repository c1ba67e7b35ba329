/*
 * Rebuilds the stat bars shown in the character gallery while ranked mode is on. Each displayed
 * stat is the definition's base value plus the matching offset from the survivor or creature
 * balance table, so the gallery shows the same totals that the definition patches return in play.
 */
using HarmonyLib;
using System.Collections.Generic;
using UnityEngine;

namespace Competitive
{
	public static partial class Patches
	{
		public static class GalleryCharacterHandlerPatch
		{
			/// <summary>
			/// The first argument is the index of the selected item in the gallery's private list.
			/// </summary>
			public static bool GetSelectedStats
			(
				List<CharacterDefinition> ___items,
				object[] __args,
				ref List<IGalleryHandler.CharacterStatData> __result
			)
			{
				if (!Localizer.Ranked) { return true; }

				CharacterDefinition characterDefinition = ___items[(int)__args[0]];
				List<IGalleryHandler.CharacterStatData> list = new List<IGalleryHandler.CharacterStatData>();

				// Each of the seven survivor bars adds the table offset only when both the
				// character id and the stat have an entry, and adds 0 otherwise. For example,
				// Speed 3 with an offset of −1 is shown as 2.
				if (characterDefinition is SurvivorDefinition survivorDefinition)
				{
					list.Add(new IGalleryHandler.CharacterStatData("Speed", survivorDefinition.Speed + (Balance.Survivors.Differences.ContainsKey(survivorDefinition.Id) && Balance.Survivors.Differences[survivorDefinition.Id].ContainsKey(SurvivorStats.Speed) ? Balance.Survivors.Differences[survivorDefinition.Id][SurvivorStats.Speed] : 0)));
					list.Add(new IGalleryHandler.CharacterStatData("Endurance", survivorDefinition.Endurance + (Balance.Survivors.Differences.ContainsKey(survivorDefinition.Id) && Balance.Survivors.Differences[survivorDefinition.Id].ContainsKey(SurvivorStats.Endurance) ? Balance.Survivors.Differences[survivorDefinition.Id][SurvivorStats.Endurance] : 0)));
					list.Add(new IGalleryHandler.CharacterStatData("Exploration", survivorDefinition.Exploration + (Balance.Survivors.Differences.ContainsKey(survivorDefinition.Id) && Balance.Survivors.Differences[survivorDefinition.Id].ContainsKey(SurvivorStats.Exploration) ? Balance.Survivors.Differences[survivorDefinition.Id][SurvivorStats.Exploration] : 0)));
					list.Add(new IGalleryHandler.CharacterStatData("Flashlight", survivorDefinition.Flashlight + (Balance.Survivors.Differences.ContainsKey(survivorDefinition.Id) && Balance.Survivors.Differences[survivorDefinition.Id].ContainsKey(SurvivorStats.Flashlight) ? Balance.Survivors.Differences[survivorDefinition.Id][SurvivorStats.Flashlight] : 0)));
					list.Add(new IGalleryHandler.CharacterStatData("Bravery", survivorDefinition.Bravery + (Balance.Survivors.Differences.ContainsKey(survivorDefinition.Id) && Balance.Survivors.Differences[survivorDefinition.Id].ContainsKey(SurvivorStats.Bravery) ? Balance.Survivors.Differences[survivorDefinition.Id][SurvivorStats.Bravery] : 0)));
					list.Add(new IGalleryHandler.CharacterStatData("Stealth", survivorDefinition.Stealth + (Balance.Survivors.Differences.ContainsKey(survivorDefinition.Id) && Balance.Survivors.Differences[survivorDefinition.Id].ContainsKey(SurvivorStats.Stealth) ? Balance.Survivors.Differences[survivorDefinition.Id][SurvivorStats.Stealth] : 0)));
					list.Add(new IGalleryHandler.CharacterStatData("Vitality", survivorDefinition.Vitality + (Balance.Survivors.Differences.ContainsKey(survivorDefinition.Id) && Balance.Survivors.Differences[survivorDefinition.Id].ContainsKey(SurvivorStats.Vitality) ? Balance.Survivors.Differences[survivorDefinition.Id][SurvivorStats.Vitality] : 0)));
				}

				// The creature check is a separate if rather than an else, but a definition cannot
				// match both types. One that matches neither produces an empty list.
				if (characterDefinition is MonsterDefinition monsterDefinition)
				{
					list.Add(new IGalleryHandler.CharacterStatData("Horror", monsterDefinition.Horror + (Balance.Monsters.Differences.ContainsKey(monsterDefinition.Id) && Balance.Monsters.Differences[monsterDefinition.Id].ContainsKey(MonsterStats.Horror) ? Balance.Monsters.Differences[monsterDefinition.Id][MonsterStats.Horror] : 0)));
					list.Add(new IGalleryHandler.CharacterStatData("MonsterSpeed", monsterDefinition.Speed + (Balance.Monsters.Differences.ContainsKey(monsterDefinition.Id) && Balance.Monsters.Differences[monsterDefinition.Id].ContainsKey(MonsterStats.Speed) ? Balance.Monsters.Differences[monsterDefinition.Id][MonsterStats.Speed] : 0)));
					list.Add(new IGalleryHandler.CharacterStatData("Instinct", monsterDefinition.Instinct + (Balance.Monsters.Differences.ContainsKey(monsterDefinition.Id) && Balance.Monsters.Differences[monsterDefinition.Id].ContainsKey(MonsterStats.Instinct) ? Balance.Monsters.Differences[monsterDefinition.Id][MonsterStats.Instinct] : 0)));
					list.Add(new IGalleryHandler.CharacterStatData("Resistance", monsterDefinition.Resistance + (Balance.Monsters.Differences.ContainsKey(monsterDefinition.Id) && Balance.Monsters.Differences[monsterDefinition.Id].ContainsKey(MonsterStats.Resistance) ? Balance.Monsters.Differences[monsterDefinition.Id][MonsterStats.Resistance] : 0)));
					list.Add(new IGalleryHandler.CharacterStatData("Strength", monsterDefinition.Strength + (Balance.Monsters.Differences.ContainsKey(monsterDefinition.Id) && Balance.Monsters.Differences[monsterDefinition.Id].ContainsKey(MonsterStats.Strength) ? Balance.Monsters.Differences[monsterDefinition.Id][MonsterStats.Strength] : 0)));
					list.Add(new IGalleryHandler.CharacterStatData("Power", monsterDefinition.Power + (Balance.Monsters.Differences.ContainsKey(monsterDefinition.Id) && Balance.Monsters.Differences[monsterDefinition.Id].ContainsKey(MonsterStats.Power) ? Balance.Monsters.Differences[monsterDefinition.Id][MonsterStats.Power] : 0)));
					list.Add(new IGalleryHandler.CharacterStatData("Totems", monsterDefinition.Totems + (Balance.Monsters.Differences.ContainsKey(monsterDefinition.Id) && Balance.Monsters.Differences[monsterDefinition.Id].ContainsKey(MonsterStats.Totems) ? Balance.Monsters.Differences[monsterDefinition.Id][MonsterStats.Totems] : 0)));
				}

				// The original method is skipped, so this list is the only stat data the gallery
				// receives.
				__result = list;

				return false;
			}
		}
	}
}
