/*
 * Replaces the game's rank and experience bookkeeping. Rank changes come from the mod's own score
 * calculation and are dropped for matches marked invalid. Match counting resets the per-match
 * variation. Experience levels up to a cap of 1000. Private fields are reached through Harmony's
 * ___ injection and by reflection, and each patch skips the game's method.
 */
using HarmonyLib;
using System;
using System.Reflection;

namespace Competitive.Patches
{
    public static class PlayerProgressManager
    {
        /// <summary>
        /// Sets the new rank for the team (__args[1]) to MMR + Emblems.Calculate(last round score),
        /// e.g. 1200 with a variation of 15 gives 1215. The generic TryGetCurrentGame is built for
        /// the game-data type found by name, and its out argument comes back through args[0].
        /// </summary>
        public static bool UpdateRank(object[] __args, ref int __result, ref int ___lastMonsterRankVariation, ref object ___monsterRank, ref int ___lastSurvivorRankVariation, ref object ___survivorRank)
        {
            try
            {
                int MMR = (int)__args[0];
                Teams team = (Teams)__args[1];
                Type gameDataType = AccessTools.TypeByName("Logic.Mode.WhiteNoiseGameData");
                MethodInfo TryGetCurrentGameGeneric = typeof(Milkstone.GameUtils.Mode.GameManager).GetMethod("TryGetCurrentGame").MakeGenericMethod(gameDataType);
                Type EncryptedInt = AccessTools.TypeByName("Logic.EncryptedInt");
                MethodInfo EncryptedIntSetter = EncryptedInt.GetProperty("Value").GetSetMethod();
                object[] args = new object[] { null };
                TryGetCurrentGameGeneric.Invoke(null, args);
                object currentGame = args[0];
                MethodInfo GetLastRoundScore = gameDataType.GetProperty("LastRoundScore").GetGetMethod();
                Scoring score = (Scoring)GetLastRoundScore.Invoke(currentGame, null);
                if (team == Teams.Survivors)
                {
                    if (!Global.IsInvalid)
                    {
                        int variation = Emblems.Calculate(score);
                        ___lastSurvivorRankVariation = variation;
                        // The rank is stored in an encrypted int, so the value goes through its
                        // Value setter by reflection.
                        EncryptedIntSetter.Invoke(___survivorRank, new object[] { MMR + variation });
                    }
                }
                else
                {
                    if (!Global.IsInvalid)
                    {
                        int variation = Emblems.Calculate(score);
                        ___lastMonsterRankVariation = variation;
                        EncryptedIntSetter.Invoke(___monsterRank, new object[] { MMR + variation });
                    }
                }
                // Always reports 0 to the caller. On any exception the error is logged and the
                // game's method is still skipped.
                __result = 0;
            }
            catch (Exception ex)
            {
                Competitive.Instance.LoggerInstance.Error(ex); return false;
            }
            return false;
        }

        /// <summary>
        /// Starts a ranked match by zeroing the per-match variation and recording a match played
        /// for the chosen team. Nothing else from the game's method runs.
        /// </summary>
        public static bool StartRankedMatch(object[] __args, global::PlayerProgressManager __instance, ref int ___matchRankVariation, object ___monsterMatches, object ___survivorMatches)
        {
            Teams team = (Teams)__args[0];
            MethodInfo AddMatchPlayed = typeof(global::PlayerProgressManager).GetMethod("AddMatchPlayed", BindingFlags.NonPublic | BindingFlags.Instance);
            ___matchRankVariation = 0;
            AddMatchPlayed.Invoke(__instance, new object[] { team == Teams.Monsters ? ___monsterMatches : ___survivorMatches });
            return false;
        }

        /// <summary>
        /// Adds __args[0] experience and returns true if at least one level was gained. The
        /// previous values are saved first.
        /// </summary>
        public static bool IncExperience(object[] __args, ref bool __result, ref int ___level, ref int ___levelProgress, ref int ___previousLevel, ref int ___previousLevelProgress)
        {
            int experience = (int)__args[0];
            ___previousLevelProgress = ___levelProgress;
            ___previousLevel = ___level;
            ___levelProgress += experience;
            bool result = false;
            // Example: at level 5 with progress 80, adding 50 gives 130. If the next level needs
            // 100, the result is level 6 with progress 30, and the loop repeats while enough is
            // left. At level 1000 progress just accumulates.
            while (___level < 1000 && ___levelProgress >= global::GameGlobals.GetExperienceToNextLevel(___level))
            {
                ___levelProgress -= global::GameGlobals.GetExperienceToNextLevel(___level);
                ___level++;
                result = true;
            }
            __result = result;
            return false;
        }
    }
}
