/*
 * Computes monster stat values for ranked play in place of the game's own lookup. The definition's
 * raw stat is taken, then the per-monster offsets from Rebalancer are added. The clothing-aware
 * variant also adds per-outfit offsets and a ±1 for the outfit's boosted and nerfed stats.
 * Developer builds log which monster is queried from menus.
 */
using HarmonyLib;
using UnityEngine;

namespace Competitive.Patches
{
    public static class MonsterDefinition
    {
        /// <summary>
        /// Returns a monster's base stat plus any Rebalancer offset for that monster and stat.
        /// Unknown stat types start from SurvivorStatValues.Ten.
        /// </summary>
        public static bool GetBaseStat(object[] __args, global::MonsterDefinition __instance, ref SurvivorStatValues __result)
        {
            if (!Localizer.Competitive) return true;
            MonsterStats type = (MonsterStats)__args[0];
            // Logs only once per stat set: on the Horror query, outside a stage, for developers.
            if (Competitive.Instance.IsDeveloper && !BaseStageScript.HasInstance && type == MonsterStats.Horror)
            {
                Competitive.Instance.LoggerInstance.Msg("The Creature " + __instance.Id + " was queried.");
            }
            SurvivorStatValues value;
            switch (type)
            {
                case MonsterStats.Totems:
                    value = __instance.Totems;
                    break;
                case MonsterStats.Speed:
                    value = __instance.Speed;
                    break;
                case MonsterStats.Instinct:
                    value = __instance.Instinct;
                    break;
                case MonsterStats.Resistance:
                    value = __instance.Resistance;
                    break;
                case MonsterStats.Power:
                    value = __instance.Power;
                    break;
                case MonsterStats.Strength:
                    value = __instance.Strength;
                    break;
                case MonsterStats.Horror:
                    value = __instance.Horror;
                    break;
                default:
                    value = SurvivorStatValues.Ten;
                    break;
            }
            // The offset is added only when both the monster id and the stat have an entry.
            if (Rebalancer.Monsters.Differences.ContainsKey(__instance.Id) && Rebalancer.Monsters.Differences[__instance.Id].ContainsKey(type)) value += Rebalancer.Monsters.Differences[__instance.Id][type];
            __result = value;
            return false;
        }

        /// <summary>
        /// Same as GetBaseStat, with outfit effects on top. Here an unknown stat type falls back to
        /// Horror, not Ten.
        /// </summary>
        public static bool GetStat(object[] __args, global::MonsterDefinition __instance, ref SurvivorStatValues __result)
        {
            if (!Localizer.Competitive) return true;
            MonsterStats type = (MonsterStats)__args[0];
            MonsterClothingDefinition clothing = (MonsterClothingDefinition)__args[1];
            foreach (MonsterPerk perk in __instance.Perks)
            {
                // Logs every perk's type and id on each call, whatever the mode of the build.
                Competitive.Instance.LoggerInstance.Msg($"{perk.GetType()} {perk.Id}");
            }
            if (Competitive.Instance.IsDeveloper && !BaseStageScript.HasInstance && type == MonsterStats.Horror)
            {
                Competitive.Instance.LoggerInstance.Msg("The Creature " + __instance.Id + " with the clothing " + clothing.Id + " was queried.");
            }
            SurvivorStatValues value;
            switch (type)
            {
                case MonsterStats.Totems:
                    value = __instance.Totems;
                    break;
                case MonsterStats.Speed:
                    value = __instance.Speed;
                    break;
                case MonsterStats.Instinct:
                    value = __instance.Instinct;
                    break;
                case MonsterStats.Resistance:
                    value = __instance.Resistance;
                    break;
                case MonsterStats.Power:
                    value = __instance.Power;
                    break;
                case MonsterStats.Strength:
                    value = __instance.Strength;
                    break;
                default:
                    value = __instance.Horror;
                    break;
            }
            if (Rebalancer.Monsters.Differences.ContainsKey(__instance.Id) && Rebalancer.Monsters.Differences[__instance.Id].ContainsKey(type)) value += Rebalancer.Monsters.Differences[__instance.Id][type];
            if (Rebalancer.Monsters.Clothing.Differences.ContainsKey(clothing.Id) && Rebalancer.Monsters.Clothing.Differences[clothing.Id].ContainsKey(type)) value += Rebalancer.Monsters.Clothing.Differences[clothing.Id][type];
            // An outfit that both boosts and nerfs the same stat nets zero. Example: base 5,
            // monster offset +1, outfit offset -1 and the stat boosted gives 5+1-1+1 = 6.
            if (clothing.BoostedStat == type) value += 1;
            if (clothing.NerfedStat == type) value -= 1;
            __result = value;
            return false;
        }
    }
}
