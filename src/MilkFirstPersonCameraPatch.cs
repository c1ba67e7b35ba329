/*
 * Places the camera at a fixed offset behind and above the local character, raised or lowered with
 * the current pitch.
 */
using UnityEngine;
using MelonLoader;

namespace Competitive
{
    public static partial class Patches
    {
        public static class MilkFirstPersonCameraPatch
        {
            #region Vanilla Tweaks, Not actually competitive

            public static void Update(MilkFirstPersonCamera __instance, Vector3 ___camOrigin, float ___currentPitch)
            {
                // Maps pitch from the upper-to-lower limit range onto 0–1 and then onto −1 to 1. A
                // pitch halfway between the limits gives 0, so the camera sits level with the base
                // offset.
                float look = Mathf.InverseLerp(-__instance.PitchLimits.UpperLimit, __instance.PitchLimits.LowerLimit, ___currentPitch);
                look = look * 2f - 1;

                float offset = 5f;
                // The camera is placed 2 units up and 5 units back along the world axes, without
                // following the character's facing.
                Vector3 fpvCam = new Vector3(0f, 2f, -offset);
                Vector3 basePosition = StageScript.Instance.LocalCharacter.transform.position;
                Vector3 upper = Vector3.up * __instance.HeadOffset.LookOffset * look;
                Vector3 target = basePosition + fpvCam + upper;

                __instance.Camera.transform.localPosition = target;
            }

            #endregion Vanilla Tweaks, Not actually competitive
        }
    }
}
