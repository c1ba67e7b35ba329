/*
 * Overrides movement speeds in ranked mode through two prefixes that skip the game's versions;
 * outside ranked, both return true and the game's own code runs. InitMovement sets the starting
 * values, and UpdateMovement recomputes walking and running speeds from the entity's current data.
 */
using Milkstone.GameUtils.Mode;

namespace Competitive.Patches
{
    public static class EntityMovement
    {
        public static bool InitMovement(EntityController ___controller, ref MilkFirstPersonController ___fpController)
        {
            if (!Localizer.Competitive)
                return true;

            // If it's a Survivor, modify the movement
            if (___controller is global::SurvivorController survivor)
            {
                // Survivors move backwards at half the multiplier from their data, with fixed base
                // walking and running speeds.
                ___fpController.BackwardsMultiplier = 0.5f * survivor.Data.BackwardsMultiplier;
                ___fpController.RunningSpeed = 3.75f;
                ___fpController.WalkingSpeed = 3.0f;
            }
            else
            {
                // Disable Sprint for the monster
                ___fpController.EnableSprint = false;
            }

            return false;
        }

        public static bool UpdateMovement(EntityController ___controller, ref MilkFirstPersonController ___fpController)
        {
            if (!Localizer.Competitive)
                return true;

            // A controller that is neither a monster nor a survivor falls through to return true,
            // so the game's own update runs for it.
            if (___controller is MonsterController monster)
            {
                float walkingSpeed = 3.0f;
                // The base speed of 3 is scaled by the monster's Speed; for example, Speed 1 while
                // invisible gives 3 × 1.5 = 4.5. When dizzy with light speedup, speed is
                // multiplied by 1.5 under direct light or by 1.25 otherwise. When dizzy without
                // it, direct light divides speed by 1.25 and other light multiplies it by 0.85.
                float speed = walkingSpeed * monster.Data.Speed;

                if (monster.Data.IsInvisible) // Invisibility Speed (x1.5)
                    speed *= 1.5f;

                if (monster.Data.SpeedBoost) // Speed boost
                    speed *= 1.5f * monster.Data.SprintSpeed;

                if (monster.Data.IsDizzy) // Dizzy Speed
                {
                    if (monster.Data.IsLightSpeedUp) // Light Speedup
                        speed *= monster.Data.UnderDirectLight ? 1.5f : 1.25f;
                    else
                        speed = monster.Data.UnderDirectLight ? speed / 1.25f : speed * 0.85f;
                }

                ___fpController.WalkingSpeed = speed;
            }
            else if (___controller is global::SurvivorController survivor)
            {
                float speed = 3f * survivor.Data.Speed;
                float flashlightOffFactor = 1f;

                // Living survivors run at 1.25 times their walking speed. With the flashlight off
                // and the slowdown flag set, both speeds drop by 0.85, so Speed 1 gives a walk of
                // 2.55 and a run of 3.1875.
                if (!survivor.Data.IsGhost)
                {
                    if (!survivor.Data.FlashlightOn && survivor.Data.FlashlightOffSlowdown)
                        flashlightOffFactor = 0.85f; // Slowdown while the flashlight is off

                    ___fpController.EnableSprint = survivor.Data.CanRun;
                    ___fpController.RunningSpeed = speed * 1.25f * flashlightOffFactor;
                    ___fpController.WalkingSpeed = speed * flashlightOffFactor;
                }
                else
                {
                    // Ghosts cannot sprint, and they walk and run at 3 × Speed × 1.0625.
                    ___fpController.EnableSprint = false;
                    ___fpController.RunningSpeed = speed * 1.25f * 0.85f;
                    ___fpController.WalkingSpeed = speed * 1.25f * 0.85f;
                }
            }
            else
                return true;

            return false;
        }
    }
}
