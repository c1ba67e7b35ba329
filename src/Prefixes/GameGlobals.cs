/*
 * Overrides the game's balancing formulas with prefixes that write __result and return false, so
 * the original method is skipped. Most act only when Localizer.Competitive is set and otherwise
 * let the game compute the value; GoalSpawnCount applies in every mode. The values cover item
 * spawn counts, finale and ritual goal counts, monster endurance and cooldown scaling by the first
 * argument, and item use durations. Harmonize wires each prefix to the game method of the same
 * name.
 */
using HarmonyLib;
using Milkstone.Utils;
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Competitive.Prefixes
{
    public static class GameGlobals
    {
        /// <summary>
        /// __0 is the item type. Each listed type gets a fixed count, and any type not listed gets
        /// 0.
        /// </summary>
        public static bool ConsumibleSpawnCountByType(ConsumibleItems __0, ref int __result)
        {
            if (!Localizer.Competitive)
            {
                return true;
            }

            switch (__0)
            {
                case ConsumibleItems.AirStrike:
                    __result = 2;
                    break;
                case ConsumibleItems.Barricade:
                    __result = 1;
                    break;
                case ConsumibleItems.Battery:
                    __result = 2;
                    break;
                case ConsumibleItems.Flashbang:
                    __result = 2;
                    break;
                case ConsumibleItems.Gadget:
                    __result = 1;
                    break;
                case ConsumibleItems.Medkit:
                    __result = 2;
                    break;
                case ConsumibleItems.RocketLauncher:
                    __result = 2;
                    break;
                default:
                    __result = 0;
                    break;
            }

            return false;
        }

        public static bool FinaleSpawnCount(int __0, ref int __result)
        {
            if (!Localizer.Competitive)
            {
                return true;
            }

            // Doubles the game's argument, so 3 becomes 6.
            __result = __0 * 2;

            return false;
        }

        public static bool Goals_BookSpawnCount(int __0, ref int __result)
        {
            if (!Localizer.Competitive)
            {
                return true;
            }

            // Returns one more than the argument, so 4 becomes 5.
            __result = __0 + 1;

            return false;
        }

        public static bool Goals_RitualItemsRequired(int __0, ref int __result)
        {
            if (!Localizer.Competitive)
            {
                return true;
            }

            // Adds 2, the same amount that Goals_RitualItemsSpawnCount adds to the spawn count.
            __result = __0 + 2;

            return false;
        }

        public static bool Goals_RitualItemsSpawnCount(int __0, ref int __result)
        {
            if (!Localizer.Competitive)
            {
                return true;
            }

            __result = __0 + 2;

            return false;
        }

        /// <summary>
        /// __2 and __3 are by-ref outputs of the game method. The return value is 12 minus the
        /// first argument, clamped to the range 8 to 10: 1 gives 10, 3 gives 9 and 5 gives 8. Fun
        /// modes set __2 to 0 and draw __3 from Next(1, 3).
        /// </summary>
        public static bool GoalSpawnCount(int __0, global::GameModes __1, ref int __2, ref int __3, ref int __result)
        {
            if (__1 == global::GameModes.GotvFun || __1 == global::GameModes.ClassicFun)
            {
                __2 = 0;
                __3 = GameMath.Random.Next(1, 3);
                __result = Math.Min(Math.Max(12 - __0, 8), 10);
            }
            else
            {
                __2 = 4;
                // The upper bound shrinks as the first argument grows. 6 - clamp(__0 - 2, 0, 2)
                // gives 6 for 2 or less, 5 for 3, and 4 for 4 and up.
                __3 = GameMath.Random.Next(2, 6 - Math.Min(Math.Max(__0 - 2, 0), 2));
                __result = Math.Min(Math.Max(12 - __0, 8), 10);
            }
            return false;
        }

        /// <summary>
        /// Registers ten prefixes, each found by its public name on the game's GameGlobals and each
        /// paired with Plugin.Finalizer.
        /// </summary>
        public static void Harmonize(Harmony Patcher)
        {
            Patcher.Patch(
                typeof(global::GameGlobals).GetMethod("ConsumibleSpawnCountByType"),
                prefix: new HarmonyMethod(typeof(GameGlobals).GetMethod(nameof(ConsumibleSpawnCountByType))),
                finalizer: new HarmonyMethod(typeof(Plugin).GetMethod(nameof(Plugin.Finalizer)))
            );
            Patcher.Patch(
                typeof(global::GameGlobals).GetMethod("FinaleSpawnCount"),
                prefix: new HarmonyMethod(typeof(GameGlobals).GetMethod(nameof(FinaleSpawnCount))),
                finalizer: new HarmonyMethod(typeof(Plugin).GetMethod(nameof(Plugin.Finalizer)))
            );
            Patcher.Patch(
                typeof(global::GameGlobals).GetMethod("Goals_BookSpawnCount"),
                prefix: new HarmonyMethod(typeof(GameGlobals).GetMethod(nameof(Goals_BookSpawnCount))),
                finalizer: new HarmonyMethod(typeof(Plugin).GetMethod(nameof(Plugin.Finalizer)))
            );
            Patcher.Patch(
                typeof(global::GameGlobals).GetMethod("Goals_RitualItemsRequired"),
                prefix: new HarmonyMethod(typeof(GameGlobals).GetMethod(nameof(Goals_RitualItemsRequired))),
                finalizer: new HarmonyMethod(typeof(Plugin).GetMethod(nameof(Plugin.Finalizer)))
            );
            Patcher.Patch(
                typeof(global::GameGlobals).GetMethod("Goals_RitualItemsSpawnCount"),
                prefix: new HarmonyMethod(typeof(GameGlobals).GetMethod(nameof(Goals_RitualItemsSpawnCount))),
                finalizer: new HarmonyMethod(typeof(Plugin).GetMethod(nameof(Plugin.Finalizer)))
            );
            Patcher.Patch(
                typeof(global::GameGlobals).GetMethod("GoalSpawnCount"),
                prefix: new HarmonyMethod(typeof(GameGlobals).GetMethod(nameof(GoalSpawnCount))),
                finalizer: new HarmonyMethod(typeof(Plugin).GetMethod(nameof(Plugin.Finalizer)))
            );
            Patcher.Patch(
                typeof(global::GameGlobals).GetMethod("MonsterBaseEndurance"),
                prefix: new HarmonyMethod(typeof(GameGlobals).GetMethod(nameof(MonsterBaseEndurance))),
                finalizer: new HarmonyMethod(typeof(Plugin).GetMethod(nameof(Plugin.Finalizer)))
            );
            Patcher.Patch(
                typeof(global::GameGlobals).GetMethod("MonsterEnduranceGainOnFlashAmount"),
                prefix: new HarmonyMethod(typeof(GameGlobals).GetMethod(nameof(MonsterEnduranceGainOnFlashAmount))),
                finalizer: new HarmonyMethod(typeof(Plugin).GetMethod(nameof(Plugin.Finalizer)))
            );
            Patcher.Patch(
                typeof(global::GameGlobals).GetMethod("MonsterSkillCooldownFactor"),
                prefix: new HarmonyMethod(typeof(GameGlobals).GetMethod(nameof(MonsterSkillCooldownFactor))),
                finalizer: new HarmonyMethod(typeof(Plugin).GetMethod(nameof(Plugin.Finalizer)))
            );
            Patcher.Patch(
                typeof(global::GameGlobals).GetMethod("SurvivorUseConsumibleItemDuration"),
                prefix: new HarmonyMethod(typeof(GameGlobals).GetMethod(nameof(SurvivorUseConsumibleItemDuration))),
                finalizer: new HarmonyMethod(typeof(Plugin).GetMethod(nameof(Plugin.Finalizer)))
            );
        }
        public static bool MonsterBaseEndurance(int __0, ref float __result)
        {
            if (!Localizer.Competitive)
            {
                return true;
            }

            // The argument is floored at 4, so 0 to 3 give the same result as 4. Endurance is 3 +
            // (p - 1), so 4 gives 6 and 6 gives 8.
            var validKillerPoints = __0 < 4 ? 4 : __0;

            __result = 3f + (validKillerPoints - 1) * 1f;

            return false;
        }
        public static bool MonsterEnduranceGainOnFlashAmount(int __0, ref float __result)
        {
            if (!Localizer.Competitive)
            {
                return true;
            }

            var validKillerPoints = __0 < 4 ? 4 : __0;

            // With the same floor, 4 gives 0.48 and 5 gives 0.56.
            __result = 0.24f + (validKillerPoints - 1) * 0.08f;

            return false;
        }
        public static bool MonsterSkillCooldownFactor(int __0, ref float __result)
        {
            if (!Localizer.Competitive)
            {
                return true;
            }

            var validKillerPoints = __0 < 4 ? 4 : __0;

            // Because p is at least 4, the factor is at most 1 and falls by 0.7 per step. 4 gives
            // 1 and 5 gives about 0.3, while 6 would give -0.4, which is clamped to 0 below; so
            // from 6 upward the factor is 0.
            float factor = 1f + (4 - validKillerPoints) * 0.7f;
            if (factor < 0f)
            {
                factor = 0f;
            }
            __result = factor;

            return false;
        }
        public static bool SurvivorUseConsumibleItemDuration(ConsumibleItems __0, ref float __result)
        {
            if (!Localizer.Competitive)
            {
                return true;
            }

            // The rocket launcher gets 0, flashbang and medkit get 1, air strike gets 8, and every
            // other item gets 4.
            switch (__0)
            {
                case ConsumibleItems.RocketLauncher:
                    __result = 0f;
                    return false;
                case ConsumibleItems.Flashbang:
                case ConsumibleItems.Medkit:
                    __result = 1f;
                    return false;
                case ConsumibleItems.AirStrike:
                    __result = 8f;
                    return false;
                default:
                    __result = 4f;
                    return false;
            }
        }
    }
}
