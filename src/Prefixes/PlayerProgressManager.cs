/*
 * Replaces two ranked-progress methods of the game's progress manager with Harmony prefixes that
 * always skip the originals. Harmonize must run once with a patcher before either prefix takes
 * effect, and each patch also attaches the plugin's shared finalizer. StartRankedMatch clears the
 * match's rank variation and counts a match for the chosen side. UpdateRank reads the current
 * game's last round score, turns it into an emblem change through Emblems.Calculate, and writes
 * the starting rank plus that change into the side's encrypted rank field.
 */
using HarmonyLib;
using System.Reflection;
using UnityEngine;

namespace Competitive.Prefixes
{
    public static class PlayerProgressManager
    {
        public static void Harmonize(Harmony Patcher)
        {
            // StartRankedMatch is public, so it is found without binding flags, while UpdateRank
            // is a private instance method and needs NonPublic | Instance.
            Patcher.Patch(
                original: typeof(global::PlayerProgressManager).GetMethod(nameof(global::PlayerProgressManager.StartRankedMatch)),
                prefix: new HarmonyMethod(typeof(PlayerProgressManager).GetMethod(nameof(StartRankedMatch))),
                finalizer: new HarmonyMethod(typeof(Plugin).GetMethod(nameof(Plugin.Finalizer)))
            );
            Patcher.Patch(
                original: typeof(global::PlayerProgressManager).GetMethod("UpdateRank", BindingFlags.Instance | BindingFlags.NonPublic),
                prefix: new HarmonyMethod(typeof(PlayerProgressManager).GetMethod(nameof(UpdateRank))),
                finalizer: new HarmonyMethod(typeof(Plugin).GetMethod(nameof(Plugin.Finalizer)))
            );
        }

        /// <summary>
        /// The original's first argument is cast to Teams, so it must be the team. Returning false
        /// means the original body never runs.
        /// </summary>
        public static bool StartRankedMatch(object[] __args, global::PlayerProgressManager __instance, ref int ___matchRankVariation, object ___monsterMatches, object ___survivorMatches)
        {
            var team = (Teams)__args[0];
            // AddMatchPlayed is private, so it is looked up and invoked by reflection, with the
            // side's match counter object as its only argument.
            var AddMatchPlayed = typeof(global::PlayerProgressManager).GetMethod("AddMatchPlayed", BindingFlags.Instance | BindingFlags.NonPublic);

            // Zeroing the variation here means that starting a match records no provisional
            // rank change.
            ___matchRankVariation = 0;
            AddMatchPlayed.Invoke(__instance, new object[] { team == Teams.Monster ? ___monsterMatches : ___survivorMatches });

            return false;
        }

        /// <summary>
        /// The original's four arguments arrive through __args in order: starting rank, team, match
        /// count and rating deviation. Only the first two affect the outcome, __result is forced to
        /// 0, and the original is skipped.
        /// </summary>
        public static bool UpdateRank(object[] __args, ref int __result, ref int ___lastMonsterRankVariation, ref object ___monsterRank, ref int ___lastSurvivorRankVariation, ref object ___survivorRank)
        {
            int starting = (int)__args[0];
            Teams team = (Teams)__args[1];

            // These types are resolved by name on every call. A null from TypeByName would make
            // the following lines throw, and the attached finalizer then receives the exception.
            var WhiteNoiseGameData = HarmonyLib.AccessTools.TypeByName("Logic.Mode.WhiteNoiseGameData");
            var TryGetCurrentGame = typeof(Milkstone.GameUtils.Mode.GameManager).GetMethod("TryGetCurrentGame").MakeGenericMethod(WhiteNoiseGameData);
            var EncryptedInt = HarmonyLib.AccessTools.TypeByName("Logic.EncryptedInt");
            var setEncryptedIntValue = EncryptedInt.GetProperty("Value").GetSetMethod();

            // TryGetCurrentGame has an out parameter, so the game data is read back from the
            // argument array after the call.
            var arguments = new object[] { null };
            TryGetCurrentGame.Invoke(null, arguments);

            object gameData = arguments[0];
            // If no game is current, gameData stays null, and invoking this instance getter on it
            // throws.
            Scoring score = (Scoring)WhiteNoiseGameData.GetProperty("LastRoundScore").GetGetMethod().Invoke(gameData, null);

            if (team == Teams.Monster)
            {
                // When Ranking is off, neither the rank nor the last variation changes, but the
                // method still returns 0 and skips the original.
                if (Plugin.Instance.Ranking)
                {
                    int emblems = Emblems.Calculate(score);
                    ___lastMonsterRankVariation = emblems;
                    // For example, a starting rank of 1200 with Emblems.Calculate returning -15
                    // stores 1185 through the Value setter.
                    setEncryptedIntValue.Invoke(___monsterRank, new object[] { starting + emblems });
                }
            }
            else
            {
                if (Plugin.Instance.Ranking)
                {
                    int emblems = Emblems.Calculate(score);
                    ___lastSurvivorRankVariation = emblems;
                    setEncryptedIntValue.Invoke(___survivorRank, new object[] { starting + emblems });
                }
            }

            __result = 0;
            return false;
        }
    }
}
