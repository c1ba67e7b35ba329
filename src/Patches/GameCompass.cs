/*
 * In competitive games, sets up the compass for the local character: monsters get 3 slices, and
 * survivors get their own slice count and a ping lifetime of 10.
 */
using UnityEngine;


namespace Competitive.Patches
{
    public static class GameCompass
    {
        public static void Start(global::GameCompass __instance)
        {
            if (!(global::StageScript.Instance.GameMode == GameModes.Competitive))
                return;
 
            if (global::StageScript.Instance.LocalCharacter is MonsterController monster)
            {
                __instance.Slices = 3;
                // Spread shrinks as the stat rises: Instinct 3 gives 1 / (3 × 1.5) ≈ 0.22, and
                // survivors use Exploration and their slice count the same way.
                __instance.Spread = 1f / (3 * (((float)monster.Data.Instinct - 1) * 0.25f + 1));
            }
            else
            {
                global::SurvivorController survivor = (global::SurvivorController)global::StageScript.Instance.LocalCharacter;

                __instance.PingLifetime = 10;

                __instance.Slices = survivor.Data.CompassSlices;
                __instance.Spread = 1f / (__instance.Slices * (((float)survivor.Data.Exploration - 1) * 0.25f + 1));
            }
        }
    }
}
