/*
 * Calls Crazy once on a living local survivor when any stage battery is unpicked, and returns
 * whether one was found.
 */
using HarmonyLib;
using MelonLoader;
using UnityEngine;

namespace Competitive
{
    public static class Fixes
    {
        public static bool Synchronize()
        {
            bool finisher = false;

            if (StageScript.Instance != null && StageScript.Instance.LocalCharacter is SurvivorController)
            {
                var survivor = StageScript.Instance.LocalCharacter as SurvivorController;

                if (StageScript.Instance.Batteries.Count > 0)
                {
                    for (int i = 0; i < StageScript.Instance.Batteries.Count; i++)
                    {
                        if (StageScript.Instance.Batteries[i].IsPicked)
                            continue;
                        // This is set before the alive check, so the result is true even when the
                        // survivor is dead.
                        finisher = true;
                        if (survivor.Data.IsAlive)
                            survivor.Crazy();
                        // Stopping at the first unpicked battery keeps Crazy to one call per
                        // invocation.
                        break;
                    }
                }
            }
            return finisher;
        }
    }
}
