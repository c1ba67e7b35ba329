/*
 * Harmony patches that change how a bot monster picks and chases survivors. The teleport getter
 * always reports false. Path updates either send the bot wandering or rebuild a path straight to
 * its current target. Target changes follow a priority rule. The game's private StartWander and
 * StartPath are looked up by name and invoked through reflection, and each patch returns false so
 * the game's own method is skipped.
 */
using HarmonyLib;
using System.Reflection;
using UnityEngine;

namespace Competitive.Patches
{
    public static class MonsterBotEntityMovement
    {
        /// <summary>
        /// Forces the Teleport property to report false.
        /// </summary>
        public static bool get_Teleport(ref bool __result)
        {
            __result = false;
            return false;
        }

        /// <summary>
        /// Replaces the follow-path update: with no target the bot falls back to wandering,
        /// otherwise a fresh A-to-B path is built every call from the bot to the target's current
        /// position.
        /// </summary>
        public static bool UpdateFollowSurvivorPath(global::MonsterBotEntityMovement __instance, ref bool ___doTeleport, global::SurvivorController ___targetSurvivor)
        {
            MethodInfo StartWander = typeof(global::MonsterBotEntityMovement).GetMethod("StartWander", BindingFlags.NonPublic | BindingFlags.Instance);
            if (___targetSurvivor == null)
            {
                StartWander.Invoke(__instance, new object[] { });
            }
            else
            {
                MethodInfo StartPath = typeof(global::MonsterBotEntityMovement).GetMethod("StartPath", BindingFlags.NonPublic | BindingFlags.Instance);
                // The target's position is passed along with the path as the path's goal.
                StartPath.Invoke(__instance, new object[] { Pathfinding.ABPath.Construct(__instance.Controller.transform.position, ___targetSurvivor.transform.position), ___targetSurvivor.transform.position });
            }
            return false;
        }

        /// <summary>
        /// Decides whether the bot switches to a new survivor (__args[0]). It returns true only
        /// when a chase starts. Any state not listed in the switch leaves start false.
        /// </summary>
        public static bool StartFollowSurvivor(object[] __args, global::MonsterBotEntityMovement __instance, 
            ref bool __result, ref Pathfinding.Path ___currentPath, ref global::MonsterBotEntityMovement.MonsterStates ___state, ref float ___stateStartTime, ref Vector3? ___targetPosition, ref global::SurvivorController ___targetSurvivor)
        {
            global::SurvivorController targetSurvivor = (global::SurvivorController)__args[0];
            bool start = false;
            switch (___state)
            {
                case global::MonsterBotEntityMovement.MonsterStates.Idle:
                case global::MonsterBotEntityMovement.MonsterStates.Wander:
                case global::MonsterBotEntityMovement.MonsterStates.FollowSound:
                case global::MonsterBotEntityMovement.MonsterStates.Hunt:
                    start = true;
                    break;
                // While already chasing, a different survivor wins only by being closer with equal
                // lives, or by having fewer lives and standing within 32 units of the current
                // target.
                case global::MonsterBotEntityMovement.MonsterStates.FollowSurvivor:
                    if (targetSurvivor == ___targetSurvivor)
                    {
                        __result = false;
                        // Same survivor: leave early so neither the path nor targetPosition is
                        // rebuilt.
                        return false;
                    }
                    // Example: with both survivors on the same lives, the current target 20 units
                    // away and the new one 10 away, the bot switches.
                    if (targetSurvivor.Data.LivesLeft == ___targetSurvivor.Data.LivesLeft 
                        && Vector3.Distance(__instance.Controller.transform.position, targetSurvivor.transform.position) < Vector3.Distance(__instance.Controller.transform.position, ___targetSurvivor.transform.position)) 
                        start = true;
                    if (targetSurvivor.Data.LivesLeft < ___targetSurvivor.Data.LivesLeft
                        && Vector3.Distance(targetSurvivor.transform.position, ___targetSurvivor.transform.position) < 32.0f)
                        start = true;
                    break;
            }
            if (start)
            {
                // Clearing the old path and stamping the state start time makes the new chase
                // begin from scratch.
                ___currentPath = null;
                ___state = global::MonsterBotEntityMovement.MonsterStates.FollowSurvivor;
                ___stateStartTime = Time.time;
                ___targetSurvivor = targetSurvivor;
                MethodInfo StartPath = typeof(global::MonsterBotEntityMovement).GetMethod("StartPath", BindingFlags.NonPublic | BindingFlags.Instance);
                StartPath.Invoke(__instance, new object[] { Pathfinding.ABPath.Construct(__instance.Controller.transform.position, targetSurvivor.transform.position), targetSurvivor.transform.position });
            }
            // The last seen position is updated even when the chase does not switch.
            ___targetPosition = targetSurvivor.transform.position;
            __result = start;
            return false;
        }
    }
}
