/*
 * In ranked mode, builds the gallery's stat bars for the selected character with rebalanced
 * values, replacing the game's list. Each stat is the definition's value plus a difference looked
 * up by character Id and stat in the Rebalancer tables, with 0 when either key is missing.
 * Survivors and monsters each get their own seven stats, all stored as SurvivorStatValues, and a
 * character that is neither gets an empty list.
 */
using System.Collections.Generic;

namespace Competitive.Patches
{
    public static class GalleryCharacterHandler
    {
        public static bool GetSelectedStats(List<CharacterDefinition> ___items, object[] __args, ref List<IGalleryHandler.CharacterStatData> __result)
        {
            if (!Localizer.Competitive)
                return true;

            // __args[0] is the selected index into the handler's own item list, read through the
            // injected ___items field.
            CharacterDefinition characterDefinition = ___items[(int)__args[0]];
            List<IGalleryHandler.CharacterStatData> characterStatDataList = new List<IGalleryHandler.CharacterStatData>();
            // Survivor stats are added in this fixed order, which is the order the gallery
            // receives them.
            if (characterDefinition is global::SurvivorDefinition survivorDefinition)
            {
                // Each entry adds the survivor's Rebalancer difference, if any, to the base value
                // before casting back. For example, a base Speed of 2 with a +1 difference shows
                // 3, and with no entry for the Id or the stat it shows 2. No clamp is applied, so
                // a difference can move the value past the enum's named values. The third argument
                // is an empty SurvivorStats?, passed the same way for every entry.
                characterStatDataList.Add(new IGalleryHandler.CharacterStatData("Speed", (SurvivorStatValues)((int)survivorDefinition.Speed + (Rebalancer.Survivors.Differences.ContainsKey(survivorDefinition.Id) && Rebalancer.Survivors.Differences[survivorDefinition.Id].ContainsKey(SurvivorStats.Speed) ? Rebalancer.Survivors.Differences[survivorDefinition.Id][SurvivorStats.Speed] : 0)), new SurvivorStats?()));
                // Endurance, Exploration, Flashlight, Bravery, Stealth and Vitality follow the
                // same lookup, each keyed by its own SurvivorStats value.
                characterStatDataList.Add(new IGalleryHandler.CharacterStatData("Endurance", (SurvivorStatValues)((int)survivorDefinition.Endurance + (Rebalancer.Survivors.Differences.ContainsKey(survivorDefinition.Id) && Rebalancer.Survivors.Differences[survivorDefinition.Id].ContainsKey(SurvivorStats.Endurance) ? Rebalancer.Survivors.Differences[survivorDefinition.Id][SurvivorStats.Endurance] : 0)), new SurvivorStats?()));
                characterStatDataList.Add(new IGalleryHandler.CharacterStatData("Exploration", (SurvivorStatValues)((int)survivorDefinition.Exploration + (Rebalancer.Survivors.Differences.ContainsKey(survivorDefinition.Id) && Rebalancer.Survivors.Differences[survivorDefinition.Id].ContainsKey(SurvivorStats.Exploration) ? Rebalancer.Survivors.Differences[survivorDefinition.Id][SurvivorStats.Exploration] : 0)), new SurvivorStats?()));
                characterStatDataList.Add(new IGalleryHandler.CharacterStatData("Flashlight", (SurvivorStatValues)((int)survivorDefinition.Flashlight + (Rebalancer.Survivors.Differences.ContainsKey(survivorDefinition.Id) && Rebalancer.Survivors.Differences[survivorDefinition.Id].ContainsKey(SurvivorStats.Flashlight) ? Rebalancer.Survivors.Differences[survivorDefinition.Id][SurvivorStats.Flashlight] : 0)), new SurvivorStats?()));
                characterStatDataList.Add(new IGalleryHandler.CharacterStatData("Bravery", (SurvivorStatValues)((int)survivorDefinition.Bravery + (Rebalancer.Survivors.Differences.ContainsKey(survivorDefinition.Id) && Rebalancer.Survivors.Differences[survivorDefinition.Id].ContainsKey(SurvivorStats.Bravery) ? Rebalancer.Survivors.Differences[survivorDefinition.Id][SurvivorStats.Bravery] : 0)), new SurvivorStats?()));
                characterStatDataList.Add(new IGalleryHandler.CharacterStatData("Stealth", (SurvivorStatValues)((int)survivorDefinition.Stealth + (Rebalancer.Survivors.Differences.ContainsKey(survivorDefinition.Id) && Rebalancer.Survivors.Differences[survivorDefinition.Id].ContainsKey(SurvivorStats.Stealth) ? Rebalancer.Survivors.Differences[survivorDefinition.Id][SurvivorStats.Stealth] : 0)), new SurvivorStats?()));
                characterStatDataList.Add(new IGalleryHandler.CharacterStatData("Vitality", (SurvivorStatValues)((int)survivorDefinition.Vitality + (Rebalancer.Survivors.Differences.ContainsKey(survivorDefinition.Id) && Rebalancer.Survivors.Differences[survivorDefinition.Id].ContainsKey(SurvivorStats.Vitality) ? Rebalancer.Survivors.Differences[survivorDefinition.Id][SurvivorStats.Vitality] : 0)), new SurvivorStats?()));
            }
            // This check is made independently of the survivor branch; a survivor gives null here
            // and skips it.
            global::MonsterDefinition monsterDefinition = characterDefinition as global::MonsterDefinition;
            if (monsterDefinition != null)
            {
                // Monster stats use the Monsters table keyed by MonsterStats, but the summed value
                // is still cast to SurvivorStatValues, so both kinds of character share one entry
                // type.
                characterStatDataList.Add(new IGalleryHandler.CharacterStatData("Horror", (SurvivorStatValues)((int)monsterDefinition.Horror + (Rebalancer.Monsters.Differences.ContainsKey(monsterDefinition.Id) && Rebalancer.Monsters.Differences[monsterDefinition.Id].ContainsKey(MonsterStats.Horror) ? Rebalancer.Monsters.Differences[monsterDefinition.Id][MonsterStats.Horror] : 0)), new SurvivorStats?()));
                // Uses the MonsterSpeed label; the value is the monster's Speed plus its Speed
                // difference.
                characterStatDataList.Add(new IGalleryHandler.CharacterStatData("MonsterSpeed", (SurvivorStatValues)((int)monsterDefinition.Speed + (Rebalancer.Monsters.Differences.ContainsKey(monsterDefinition.Id) && Rebalancer.Monsters.Differences[monsterDefinition.Id].ContainsKey(MonsterStats.Speed) ? Rebalancer.Monsters.Differences[monsterDefinition.Id][MonsterStats.Speed] : 0)), new SurvivorStats?()));
                // Logs the monster's unadjusted base speed on every call.
                Competitive.Instance.LoggerInstance.Msg((int)monsterDefinition.Speed);
                // Instinct, Resistance, Strength, Power and Totems follow the same Monsters table
                // lookup.
                characterStatDataList.Add(new IGalleryHandler.CharacterStatData("Instinct", (SurvivorStatValues)((int) monsterDefinition.Instinct + (Rebalancer.Monsters.Differences.ContainsKey(monsterDefinition.Id) && Rebalancer.Monsters.Differences[monsterDefinition.Id].ContainsKey(MonsterStats.Instinct) ? Rebalancer.Monsters.Differences[monsterDefinition.Id][MonsterStats.Instinct] : 0)), new SurvivorStats?()));
                characterStatDataList.Add(new IGalleryHandler.CharacterStatData("Resistance", (SurvivorStatValues)((int)monsterDefinition.Resistance + (Rebalancer.Monsters.Differences.ContainsKey(monsterDefinition.Id) && Rebalancer.Monsters.Differences[monsterDefinition.Id].ContainsKey(MonsterStats.Resistance) ? Rebalancer.Monsters.Differences[monsterDefinition.Id][MonsterStats.Resistance] : 0)), new SurvivorStats?()));
                characterStatDataList.Add(new IGalleryHandler.CharacterStatData("Strength", (SurvivorStatValues)((int)monsterDefinition.Strength + (Rebalancer.Monsters.Differences.ContainsKey(monsterDefinition.Id) && Rebalancer.Monsters.Differences[monsterDefinition.Id].ContainsKey(MonsterStats.Strength) ? Rebalancer.Monsters.Differences[monsterDefinition.Id][MonsterStats.Strength] : 0)), new SurvivorStats?()));
                characterStatDataList.Add(new IGalleryHandler.CharacterStatData("Power", (SurvivorStatValues)((int)monsterDefinition.Power + (Rebalancer.Monsters.Differences.ContainsKey(monsterDefinition.Id) && Rebalancer.Monsters.Differences[monsterDefinition.Id].ContainsKey(MonsterStats.Power) ? Rebalancer.Monsters.Differences[monsterDefinition.Id][MonsterStats.Power] : 0)), new SurvivorStats?()));
                characterStatDataList.Add(new IGalleryHandler.CharacterStatData("Totems", (SurvivorStatValues)((int)monsterDefinition.Totems + (Rebalancer.Monsters.Differences.ContainsKey(monsterDefinition.Id) && Rebalancer.Monsters.Differences[monsterDefinition.Id].ContainsKey(MonsterStats.Totems) ? Rebalancer.Monsters.Differences[monsterDefinition.Id][MonsterStats.Totems] : 0)), new SurvivorStats?()));
            }
            // Returning false with __result set makes this list the method's result.
            __result = characterStatDataList;

            return false;
        }
    }
}
