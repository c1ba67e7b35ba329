/*
 * In ranked mode, builds the perk list shown for a character in the gallery. Survivors lose the
 * perks with Id BigBoy and Elder and keep the rest in order. Any character that is not a survivor
 * is treated as a monster and shows all its perks.
 */
using System.Collections.Generic;


namespace Competitive.Patches
{
    public static class GalleryCharacterSkinHandler
    {
        public static bool GetCharacterPerks(object[] __args, ref List<Perk> __result)
        {
            if (!Localizer.Competitive)
                return true;


            CharacterDefinition characterDefinition = (CharacterDefinition)__args[0];
            List<Perk> perkList = new List<Perk>();
            if (characterDefinition is global::SurvivorDefinition survivorDefinition)
            {
                foreach (SurvivorPerk perk in survivorDefinition.Perks)
                {
                    if (perk.Id == "BigBoy")
                    {
                        continue;
                    }
                    if (perk.Id == "Elder")
                    {
                        continue;
                    }
                    perkList.Add(perk);
                }
            }
            else
            {
                global::MonsterDefinition monsterDefinition = characterDefinition as global::MonsterDefinition;
                foreach (MonsterPerk perk in monsterDefinition.Perks)
                {
                    perkList.Add(perk);
                }
            }
            // The new list replaces the game's result, and returning false skips the original.
            __result = perkList;
            return false;
        }
    }
}
