/*
 * Harmony prefixes that reshape survivor rules: catches are counted per survivor slot, the compass
 * interval is fixed in one game mode, the auto-balance boost is blocked, and using an empty
 * consumable slot in competitive play is handled entirely here. Harmonize registers all four on
 * the game's SurvivorData, each with the plugin's Finalizer. The catch counter indexes
 * Plugin.Instance.Catches by the survivor's position in StageScript.Instance.Survivors. It
 * therefore depends on StartGame having filled that list with one entry per survivor, in the same
 * order.
 */
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace Competitive.Prefixes
{
    public static class SurvivorData
    {
        /// <summary>
        /// Fetched once by reflection because ChangeState is a private instance method;
        /// UsedConsumibleItem needs it to leave the Healing state while the original method is
        /// skipped.
        /// </summary>
        public static MethodInfo ChangeState = typeof(global::SurvivorData).GetMethod("ChangeState", BindingFlags.NonPublic | BindingFlags.Instance);

        /// <summary>
        /// Returns void, so the original Catch still runs afterwards; this prefix only updates the
        /// counter, and a survivor that cannot be caught is not counted.
        /// </summary>
        public static void Catch(global::SurvivorData __instance)
        {
            if (!__instance.CanBeCaught) { return; }

            for (int i = 0; i < global::StageScript.Instance.Survivors.Count; i++)
            {
                if (global::StageScript.Instance.Survivors[i] != __instance.Controller) { continue; }

                    Plugin.Instance.Catches[i]++;
                    // The count is clamped at 2. A survivor already at 2 goes to 3 and is set
                    // straight back, so a third or later catch never raises it further.
                    if (Plugin.Instance.Catches[i] > 2)
                    {
                        Plugin.Instance.Catches[i] = 2;

                        return;
                    }

                    break;
            }
        }

        /// <summary>
        /// Only in WhiteNoise2 is the interval replaced by 60, whatever the original getter would
        /// return; other modes fall through to the original.
        /// </summary>
        public static bool CompassUseInterval(global::SurvivorData __instance, ref float __result)
        {
            if (global::StageScript.Instance.GameMode != GameModes.WhiteNoise2) { return true; }

            __result = 60f;

            return false;
        }

        public static void Harmonize(Harmony Patcher)
        {
            Patcher.Patch(typeof(global::SurvivorData).GetMethod("Catch"), prefix: new HarmonyMethod(typeof(SurvivorData).GetMethod("Catch")), finalizer: new HarmonyMethod(typeof(Plugin).GetMethod("Finalizer")));
            Patcher.Patch(typeof(global::SurvivorData).GetProperty("CompassUseInterval").GetGetMethod(), prefix: new HarmonyMethod(typeof(SurvivorData).GetMethod("CompassUseInterval")), finalizer: new HarmonyMethod(typeof(Plugin).GetMethod("Finalizer")));
            Patcher.Patch(typeof(global::SurvivorData).GetMethod("SetAutoBalanceBoost"), prefix: new HarmonyMethod(typeof(SurvivorData).GetMethod("SetAutoBalanceBoost")), finalizer: new HarmonyMethod(typeof(Plugin).GetMethod("Finalizer")));
            Patcher.Patch(typeof(global::SurvivorData).GetMethod("UsedConsumibleItem"), prefix: new HarmonyMethod(typeof(SurvivorData).GetMethod("UsedConsumibleItem")), finalizer: new HarmonyMethod(typeof(Plugin).GetMethod("Finalizer")));
        }

        /// <summary>
        /// Returning false skips the original on every call, so the boost is never applied, in any
        /// mode and whether or not competitive play is on.
        /// </summary>
        public static bool SetAutoBalanceBoost() => false;

        public static bool UsedConsumibleItem(System.Action<ConsumibleItems> ___OnUseConsumibleItem, ref ConsumibleItems? ___currentConsumibleItem, global::SurvivorData.SurvivorStates ___state, ref int ___usedConsumibleItems, ref Milkstone.Utils.LimitedInt ___lives, ConsumibleItems __0, global::SurvivorData __instance)
        {
            if (!Localizer.Competitive) { return true; }

            // Only the None item is taken over here; any real item runs the original method.
            if (__0 != ConsumibleItems.None) { return true; }

            // Restores a life and counts the use, then raises the item event with None and clears
            // the held item.
            ___lives.Value++;
            ___usedConsumibleItems++;

            if (___OnUseConsumibleItem != null) { ___OnUseConsumibleItem(__0); }

            ___currentConsumibleItem = null;

            // Leaving Healing keeps the survivor from staying in that state, because the original
            // method that would otherwise handle it does not run.
            if (___state == global::SurvivorData.SurvivorStates.Healing) { ChangeState.Invoke(__instance, new object[1] { global::SurvivorData.SurvivorStates.Normal }); }

            return false;
        }
    }
}
