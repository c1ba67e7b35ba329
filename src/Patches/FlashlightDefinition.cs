/*
 * In ranked mode, answers a flashlight's stat query itself instead of the game. Speed is capped at
 * 3, Endurance, Stealth and Exploration come from the definition, and every other stat reads 3.
 */
namespace Competitive.Patches
{
    public static class FlashlightDefinition
    {
        public static bool GetStat(object[] __args, global::FlashlightDefinition __instance, ref SurvivorStatValues __result)
        {
            if (!Localizer.Competitive)
                return true;

            SurvivorStats stat = (SurvivorStats)__args[0];
            if (Competitive.Instance.IsDeveloper && !BaseStageScript.HasInstance && (stat == SurvivorStats.Bravery))
                Competitive.Instance.LoggerInstance.Msg($"The Flashlight {__instance.Id} was queried.");
            SurvivorStatValues value = stat switch
            {
                SurvivorStats.Speed => (int)__instance.Speed < 3 ? __instance.Speed : (SurvivorStatValues)3,
                SurvivorStats.Endurance => __instance.Endurance,
                SurvivorStats.Stealth => __instance.Stealth,
                SurvivorStats.Exploration => __instance.Exploration,
                _ => (SurvivorStatValues)3,
            };


            // A per-flashlight difference is then added if one exists for this Id and stat; for
            // example, Speed 4 is capped to 3, and a −1 difference gives 2.
            if (Rebalancer.Flashlights.Differences.ContainsKey(__instance.Id) && Rebalancer.Flashlights.Differences[__instance.Id].ContainsKey(stat))
                value += Rebalancer.Flashlights.Differences[__instance.Id][stat];

            __result = value;

            return false;
        }
    }
}
