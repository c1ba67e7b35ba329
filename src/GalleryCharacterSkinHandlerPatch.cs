/*
 * Filters the perk list shown for a character in the gallery while ranked mode is on. Survivors
 * lose the BigBoy and Elder perks, which SurvivorDataPatch.CreatePerks also leaves out in play,
 * and creatures keep all their perks.
 */
using HarmonyLib;
using System.Collections.Generic;
using UnityEngine;

namespace Competitive
{
	public static partial class Patches
	{
		public static class GalleryCharacterSkinHandlerPatch
		{
			public static bool GetCharacterPerks
			(
				object[] __args,
				ref List<Perk> __result
			)
			{
				if (!Localizer.Ranked) { return true; }

				CharacterDefinition characterDefinition = (CharacterDefinition)__args[0];
				List<Perk> list = new List<Perk>();

				// A null definition yields an empty list instead of falling through to the
				// original method.
				if (characterDefinition != null)
				{
					if (characterDefinition is SurvivorDefinition)
					{
						foreach (SurvivorPerk perk in (characterDefinition as SurvivorDefinition).Perks)
						{
							if (perk.Id == "BigBoy") { continue; }
							if (perk.Id == "Elder") { continue; }
							list.Add(perk);
						}
					}
					else
					{
						// Every definition that is not a survivor is cast straight to
						// MonsterDefinition.
						var monsterDefinition = (MonsterDefinition)characterDefinition;
						foreach (MonsterPerk perk in monsterDefinition.Perks)
						{
							list.Add(perk);
						}
					}
				}

				__result = list;

				return false;
			}
		}
	}
}
