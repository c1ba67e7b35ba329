/*
 * Changes the creature bot's chase behaviour. Teleporting is turned off, the path is recomputed
 * toward the tracked survivor on every follow update, and rules are set for when the bot switches
 * targets. All three prefixes skip the originals and call the bot's private StartPath and
 * StartWander through reflection.
 */
using HarmonyLib;
using UnityEngine;
using MelonLoader;
using System.Reflection;
using Pathfinding;
using Milkstone;
using Milkstone.Logic.Monster.Ai.Entity;

namespace Competitive
{
	public static partial class Patches
	{
		public static class MonsterBotEntityMovementPatch
		{
			/// <summary>
			/// This method overrides the Creature's getter for Teleport.
			/// </summary>
			public static bool get_Teleport(ref bool __result)
			{
				// Teleport always reads false, in every game mode.
				__result = false;
				return false;
			}

			public static bool UpdateFollowSurvivorPath(MonsterBotEntityMovement __instance, ref bool ___doTeleport, SurvivorController ___targetSurvivor)
			{
				var StartWander = typeof(MonsterBotEntityMovement).GetMethod("StartWander", BindingFlags.Instance | BindingFlags.NonPublic);

				// Losing the target sends the bot back to wandering instead of stopping.
				if (___targetSurvivor == null)
				{
					StartWander.Invoke(__instance, new object[] { });
					return false;
				}

				float distance = Vector3.Distance(___targetSurvivor.transform.position, __instance.Controller.transform.position);

				var StartPath = typeof(MonsterBotEntityMovement).GetMethod("StartPath", BindingFlags.Instance | BindingFlags.NonPublic);
				// A fresh path from the creature to the survivor's current position is requested
				// on every call.
				StartPath.Invoke(__instance, new object[] { ABPath.Construct(__instance.Controller.transform.position, ___targetSurvivor.transform.position, null), ___targetSurvivor.transform.position });

				return false;
			}

			/// <summary>
			/// Decides whether the bot starts chasing the given survivor. Idle-like states always
			/// accept, the following state switches only under the two rules below, and any state
			/// not listed refuses.
			/// </summary>
			public static bool StartFollowSurvivor
			(
				object[] __args,
				MonsterBotEntityMovement __instance,
				ref bool __result,
				ref Pathfinding.Path ___currentPath,
				ref MonsterBotEntityMovement.MonsterStates ___state,
				ref float ___stateStartTime,
				ref Vector3? ___targetPosition,
				ref SurvivorController ___targetSurvivor
			)
			{
				var survivor = (SurvivorController)__args[0];
				bool start = false;

				switch (___state)
				{
					case MonsterBotEntityMovement.MonsterStates.WaitingInDoor:
					case MonsterBotEntityMovement.MonsterStates.Scanning:
					case MonsterBotEntityMovement.MonsterStates.StunnedFromLights:
					case MonsterBotEntityMovement.MonsterStates.Teleport:
						start = true;
						break;
					case MonsterBotEntityMovement.MonsterStates.FollowingSurvivor:
						// Asking to chase the current target returns false, and targetPosition is
						// left as it was.
						if (___targetSurvivor == survivor)
						{
							__result = false;
							return false;
						}
						// With equal lives left, the bot switches to the new survivor if they are
						// closer to the creature than the current target.
						if (survivor.Data.LivesLeft == ___targetSurvivor.Data.LivesLeft && Vector3.Distance(__instance.Controller.transform.position, survivor.transform.position) < Vector3.Distance(__instance.Controller.transform.position, ___targetSurvivor.transform.position))
						{
							start = true;
							break;
						}
						// A survivor with fewer lives left wins if they stand within 32 units of
						// the current target, even when farther from the creature.
						if (survivor.Data.LivesLeft < ___targetSurvivor.Data.LivesLeft && Vector3.Distance(survivor.transform.position, ___targetSurvivor.transform.position) < 32f)
						{
							start = true;
							break;
						}

						break;
				}

				// Starting a chase clears the old path, records the state change time and begins a
				// new path to the survivor.
				if (start)
				{
					___currentPath = null;
					___state = MonsterBotEntityMovement.MonsterStates.FollowingSurvivor;
					___stateStartTime = Time.time;
					___targetSurvivor = survivor;

					var StartPath = typeof(MonsterBotEntityMovement).GetMethod("StartPath", BindingFlags.Instance | BindingFlags.NonPublic);
					StartPath.Invoke(__instance, new object[] { ABPath.Construct(__instance.Controller.transform.position, survivor.transform.position, null), survivor.transform.position });
				}

				// The target position follows the given survivor even when no chase starts.
				___targetPosition = survivor.transform.position;
				__result = start;

				return false;
			}
		}
	}
}
