/*
 * Harmony prefix replacements for game tuning functions. Each one reads the original call's
 * arguments from __args and writes its own value into __result. Returning false skips the
 * original, and returning true lets it run. Several of them act only while Localizer.Competitive is
 * set, and the monster ones act only when the stage is in THEHUNTED mode. The count patches wrap
 * their work in a try block: on any exception they log it and fall back to the original. The
 * finale counts read survivor numbers from StageScript.Instance, so they need a running stage.
 */
using Milkstone.Utils;
using MelonLoader;

namespace Competitive.Patches
{
    public static class GameGlobals
    {
        /// <summary>
        /// Item use time in seconds. Any item not listed takes 4.5. LORECODE takes 6, TORNIQUET and
        /// FUEL take 1, and FUSEBOX is instant. This applies whether or not ranked play is on, and
        /// the original is always skipped.
        /// </summary>
        public static bool SurvivorUseConsumibleItemDuration(object[] __args, ref float __result)
        {
            ConsumibleItems type = (ConsumibleItems)__args[0];
            float duration = 4.5f;

            switch (type)
            {
                case ConsumibleItems.LORECODE:
                    duration = 6.0f;
                    break;
                case ConsumibleItems.TORNIQUET:
                    duration = 1.0f;
                    break;
                case ConsumibleItems.FUSEBOX:
                    duration = 0.0f;
                    break;
                case ConsumibleItems.FUEL:
                    duration = 1.0f;
                    break;
            }
            __result = duration;

            return false;
        }

        /// <summary>
        /// Linear scale of 5% per stat step, starting from 1.0. A stat whose int value is 3 gives
        /// 1.0 + 3 × 0.05 = 1.15, and 0 gives exactly 1.0.
        /// </summary>
        public static bool MonsterSpeedMultiplier(object[] __args, ref float __result)
        {
            SurvivorStatValues value = (SurvivorStatValues)__args[0];
            __result = 1.0f + (int)value * 0.05f;

            return false;
        }

        /// <summary>
        /// Centres the scale on stat value 5, so 5 gives 1.0, 3 gives 0.9 and 7 gives 1.1. The
        /// method returns false, so the original is skipped and this value stands.
        /// </summary>
        public static bool SurvivorSpeedMultiplier(object[] __args, ref float __result)
        {
            SurvivorStatValues value = (SurvivorStatValues)__args[0];
            __result = 1.0f + ((int)value - 5.0f) * 0.05f;

            return false;
        }

        /// <summary>
        /// In ranked play the wounded speed factor is always 1.0, whatever the wound count or base
        /// speed passed in.
        /// </summary>
        public static bool SurvivorWoundedSpeed(object[] __args, ref float __result)
        {
            if (!Localizer.Competitive) return true;

            LimitedInt woundCount = (LimitedInt)__args[0];
            float baseSpeed = (float)__args[1];

            __result = 1.0f;

            return false;
        }

        /// <summary>
        /// Ranked spawn count per item type; any type not in the switch gets 0.
        /// </summary>
        public static bool ConsumibleSpawnCountByType(object[] __args, ref int __result)
        {
            if (!Localizer.Competitive) return true;

            try
            {
                ConsumibleItems type = (ConsumibleItems)__args[0];

                switch (type)
                {
                    case ConsumibleItems.LORECODE: __result = 2; break;
                    case ConsumibleItems.KEY: __result = 3; break;
                    case ConsumibleItems.KEYCARD: __result = 3; break;
                    case ConsumibleItems.FUEL: __result = 3; break;
                    case ConsumibleItems.INJURYSPRAY: __result = 3; break;
                    case ConsumibleItems.TORNIQUET: __result = 3; break;
                    case ConsumibleItems.FUSEBOX: __result = 2; break;
                    default: __result = 0; break;
                }
            }
            catch (System.Exception e)
            {
                Competitive.Instance.LoggerInstance.Error(e);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Ranked pick count is twice the starting survivors minus those no longer present. For
        /// example, 4 initial and 3 current survivors give 4 × 2 − 1 = 7.
        /// </summary>
        public static bool FinalePickCount(ref int __result)
        {
            if (!Localizer.Competitive) return true;

            try
            {
                int lostSurvivors = global::StageScript.Instance.InitialSurvivorCount - global::StageScript.Instance.CurrentSurvivorCount;
                __result = global::StageScript.Instance.InitialSurvivorCount * 2 - lostSurvivors;
            }
            catch (System.Exception e)
            {
                Competitive.Instance.LoggerInstance.Error(e);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Uses the same lost-survivor count as FinalePickCount, applied to the passed base plus
        /// one. For example, base 3 with 4 initial and 3 current survivors gives 3 × 2 − 1 + 1 = 6.
        /// </summary>
        public static bool FinaleSpawnCount(object[] __args, ref int __result)
        {
            if (!Localizer.Competitive) return true;

            try
            {
                int lostSurvivors = global::StageScript.Instance.InitialSurvivorCount - global::StageScript.Instance.CurrentSurvivorCount;
                int baseSpawnCount = (int)__args[0];
                __result = (baseSpawnCount * 2) - lostSurvivors + 1;
            }
            catch (System.Exception e)
            {
                Competitive.Instance.LoggerInstance.Error(e);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Ranked play asks for one more book than the passed count, so 5 becomes 6.
        /// </summary>
        public static bool Goals_BookSpawnCount(object[] __args, ref int __result)
        {
            if (!Localizer.Competitive) return true;

            try
            {
                int bookCount = (int)__args[0];
                __result = bookCount + 1;
            }
            catch (System.Exception e)
            {
                Competitive.Instance.LoggerInstance.Error(e);

                return true;
            }

            return false;
        }

        /// <summary>
        /// The ranked ritual requirement is fixed at 6 whatever value is passed in.
        /// </summary>
        public static bool Goals_RitualItemsRequired(object[] __args, ref int __result)
        {
            if (!Localizer.Competitive) return true;

            try
            {
                int requirement = (int)__args[0];
                __result = 6;
            }
            catch (System.Exception e)
            {
                Competitive.Instance.LoggerInstance.Error(e);

                return true;
            }

            return false;
        }

        /// <summary>
        /// The spawn count is fixed at 6, the same as the ranked requirement, so the numbers of
        /// ritual items spawned and required match.
        /// </summary>
        public static bool Goals_RitualItemsSpawnCount(object[] __args, ref int __result)
        {
            if (!Localizer.Competitive) return true;

            try
            {
                int requirement = (int)__args[0];
                __result = 6;
            }
            catch (System.Exception e)
            {
                Competitive.Instance.LoggerInstance.Error(e);

                return true;
            }

            return false;
        }

        public static bool GoalSpawnCount(object[] __args, ref int __result)
        {
            if (!Localizer.Competitive) return true;

            try
            {
                int baseCount = (int)__args[0];
                GameModes gameMode = (GameModes)__args[1];

                // Only THEHUNTED mode is changed; other modes return true before any argument slot
                // is written, so the original runs.
                if (gameMode != GameModes.THEHUNTED)
                    return true;

                // Writes 4 and 2 into the third and fourth argument slots and fixes the goal count
                // at 9.
                __args[2] = 4;
                __args[3] = 2;

                __result = 9;
            }
            catch (System.Exception e)
            {
                Competitive.Instance.LoggerInstance.Error(e);
                return true;
            }

            return false;
        }

        /// <summary>
        /// These monster patches check only the game mode, not the ranked flag, and need
        /// StageScript.Instance to be set.
        /// </summary>
        public static bool MonsterBaseEndurance(ref float __result)
        {
            if (global::StageScript.Instance.GameMode != GameModes.THEHUNTED)
                return true;

            __result = 6;

            return false;
        }

        public static bool MonsterEnduranceGainOnFlashAmount(ref float __result)
        {
            if (global::StageScript.Instance.GameMode != GameModes.THEHUNTED)
                return true;

            __result = 0.5f;

            return false;
        }

        /// <summary>
        /// Rewrites the survivor-count argument to 4 and returns true, so the original cooldown
        /// code runs as if four survivors were present, whatever the real number.
        /// </summary>
        public static bool MonsterSkillCooldownFactor(ref int numberOfSurvivors)
        {
            if (global::StageScript.Instance.GameMode != GameModes.THEHUNTED)
                return true;

            numberOfSurvivors = 4;

            return true;
        }
    }
}
