/*
 * Computes survivor stats in ranked matches by taking the definition's raw value and adding
 * integer deltas registered in Rebalancer. GetStat also adds any clothing delta and the clothing's
 * own boost and nerf. Developers get a log line whenever bravery is queried while no stage exists.
 * Outside ranked the game's methods run unchanged.
 */
using HarmonyLib;
using Milkstone;
using UnityEngine;

namespace Competitive.Patches {
    public static class SurvivorDefinition {
        [HarmonyPatch(typeof(global::SurvivorDefinition), nameof(global::SurvivorDefinition.GetBaseStat))]
        public static bool GetBaseStat(object[] __args, global::SurvivorDefinition __instance, ref SurvivorStatValues __result) {
            if (!Localizer.Competitive) return true;
            // The first argument picks the stat.
            var stat = (SurvivorStats)__args[0];
            var result = default(SurvivorStatValues);
            if (Competitive.Instance.IsDeveloper && !BaseStageScript.HasInstance && stat == SurvivorStats.BRAVERY) Competitive.Instance.LoggerInstance.Msg("The Investigator " + __instance.Id + " was queried.");
            // A stat with no matching branch keeps default(SurvivorStatValues), and only a
            // registered delta is added to it.
            if (stat == SurvivorStats.BRAVERY) result = __instance.Bravery;
            if (stat == SurvivorStats.ENDURANCE) result = __instance.Endurance;
            if (stat == SurvivorStats.EXPLORATION) result = __instance.Exploration;
            if (stat == SurvivorStats.FLASHLIGHT) result = __instance.Flashlight;
            if (stat == SurvivorStats.SPEED) result = __instance.Speed;
            if (stat == SurvivorStats.STEALTH) result = __instance.Stealth;
            if (stat == SurvivorStats.VITALITY) result = __instance.Vitality;
            // Adds the survivor's delta only when both the survivor id and this stat were
            // registered.
            if (Rebalancer.Survivors.Differences.ContainsKey(__instance.Id) && Rebalancer.Survivors.Differences[__instance.Id].ContainsKey(stat)) result += Rebalancer.Survivors.Differences[__instance.Id][stat];
            __result = result;
            return false;
        }
        [HarmonyPatch(typeof(global::SurvivorDefinition), nameof(global::SurvivorDefinition.GetStat))]
        public static bool GetStat(object[] __args, global::SurvivorDefinition __instance, ref SurvivorStatValues __result) {
            if (!Localizer.Competitive) return true;
            var stat = (SurvivorStats)__args[0];
            var survivorClothingDefinition = (SurvivorClothingDefinition)__args[1];
            if (Competitive.Instance.IsDeveloper && !BaseStageScript.HasInstance && stat == SurvivorStats.BRAVERY) Competitive.Instance.LoggerInstance.Msg("The Investigator " + __instance.Id + " with the clothing " + survivorClothingDefinition.Id + " was queried.");
            // Any unlisted stat starts from NORMAL, unlike GetBaseStat.
            var result = stat switch {
                SurvivorStats.BRAVERY => __instance.Bravery,
                SurvivorStats.ENDURANCE => __instance.Endurance,
                SurvivorStats.EXPLORATION => __instance.Exploration,
                SurvivorStats.FLASHLIGHT => __instance.Flashlight,
                SurvivorStats.SPEED => __instance.Speed,
                SurvivorStats.STEALTH => __instance.Stealth,
                SurvivorStats.VITALITY => __instance.Vitality,
                _ => SurvivorStatValues.NORMAL
            };
            if (Rebalancer.Survivors.Differences.ContainsKey(__instance.Id) && Rebalancer.Survivors.Differences[__instance.Id].ContainsKey(stat)) result += Rebalancer.Survivors.Differences[__instance.Id][stat];
            // The clothing delta applies on top of the survivor delta. For example, a survivor
            // delta of +1, a clothing delta of -1 and the clothing boosting this stat give a net
            // +1 over the raw value. Nothing here limits the sum to the enum's named values.
            if (Rebalancer.Survivors.Clothing.Differences.ContainsKey(survivorClothingDefinition.Id) && Rebalancer.Survivors.Clothing.Differences[survivorClothingDefinition.Id].ContainsKey(stat)) result += Rebalancer.Survivors.Clothing.Differences[survivorClothingDefinition.Id][stat];
            if (survivorClothingDefinition.BoostedStat == stat) result++;
            if (survivorClothingDefinition.NerfedStat == stat) result--;
            __result = result;
            return false;
        }
    }
}
