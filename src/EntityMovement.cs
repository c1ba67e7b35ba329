/*
 * Replaces survivor and creature movement setup and the per-update speed refresh while ranked mode
 * is on. Both prefixes write walking speed, running speed and sprint permission straight onto the
 * first-person controller. When ranked mode is off, the game's own methods run instead.
 */
using HarmonyLib;
using MelonLoader;
using UnityEngine;
using UnityEngine.Networking;

namespace Competitive
{
	public static partial class Patches
	{
		#region Survivor and Creature Movements

		/// <summary>
		/// Patches for entity movements, overriding the InitMovement and UpdateMovement methods.
		/// </summary>
		public static class EntityMovement
		{
			/// <summary>
			/// Sets starting speeds: survivors get a 3 walk and a 4.5 run, scaled by the
			/// wounded-speed formula. Any other controller only has sprint turned off.
			/// </summary>
			public static bool InitMovement
			(
				EntityController ___controller,
				MilkFirstPersonController ___fpController
			)
			{
				if (!Localizer.Ranked) { return true; }

				if (___controller is SurvivorController survivor)
				{
					___fpController.BackwardsMultiplier = 0.5f * survivor.Data.BackwardsMultiplier;
					___fpController.RunningSpeed = 4.5f * GameGlobals.SurvivorWoundedSpeed(survivor.Data.Lives, (float)survivor.Data.Vitality);
					___fpController.WalkingSpeed = 3f * GameGlobals.SurvivorWoundedSpeed(survivor.Data.Lives, (float)survivor.Data.Vitality);
				} else
				{
					___fpController.EnableSprint = false;
				}

				return false;
			}

			/// <summary>
			/// Recomputes speeds every update. Creatures get a fixed base speed and multiplicative
			/// modifiers. Survivors get a flashlight slowdown or fixed ghost speeds. Any other
			/// controller keeps the original behaviour.
			/// </summary>
			public static bool UpdateMovement
			(
				EntityController ___controller,
				MilkFirstPersonController ___fpController
			)
			{
				if (!Localizer.Ranked) { return true; }

				if (___controller is MonsterController monster)
				{
					float speed = 4.6f;

					if (monster.Data.IsDizzy)
					{
						// Dizziness speeds the creature up when IsLightSpeedUp is set and slows it
						// otherwise, more strongly under direct light. For example, 4.6 × 1.30 =
						// 5.98 and 4.6 / 1.25 = 3.68.
						speed = monster.Data.IsLightSpeedUp
							? speed * (monster.Data.UnderDirectLight ? 1.30f : 1.20f)
							: speed / (monster.Data.UnderDirectLight ? 1.25f : 1.15f);
					}

					// The two bonuses stack on whatever the dizzy step produced. For example, an
					// invisible, boosted creature that is not dizzy walks at 4.6 × 1.25 × 1.5 =
					// 8.625.
					if (monster.Data.IsInvisible) { speed *= 1.25f; }
					if (monster.Data.SpeedBoost) { speed *= 1.50f; }

					___fpController.WalkingSpeed = speed;

					return false;
				}

				if (___controller is SurvivorController survivor)
				{
					float speedMultiplier = 1.00f;

					if (!survivor.Data.IsGhost)
					{
						// The 0.9 factor only applies when the flashlight is off and the survivor
						// has the FlashlightOffSlowdown flag. That gives a 3.6 run and a 2.7 walk.
						if (!survivor.Data.FlashlightOn && survivor.Data.FlashlightOffSlowdown)
						{
							speedMultiplier = 0.9f;
						}

						___fpController.EnableSprint = survivor.Data.CanRun;
						___fpController.RunningSpeed = 4.0f * speedMultiplier;
						___fpController.WalkingSpeed = 3.0f * speedMultiplier;
					} else
					{
						___fpController.EnableSprint = false;
						___fpController.RunningSpeed = 3.0f;
						___fpController.WalkingSpeed = 3.0f;
					}

					return false;
				}

				return true;
			}
		}

		#endregion Survivor and Creature Movements
	}
}
