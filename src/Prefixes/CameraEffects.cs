/*
 * Registers an empty Harmony prefix on the game's camera-effect settings method, with the plugin's
 * Finalizer catching exceptions thrown there.
 */
using System;
using UnityEngine;
using BepInEx;
using HarmonyLib;
using System.Reflection;

namespace Competitive.Prefixes
{
    public static class CameraEffects
    {
        /// <summary>
        /// Harmony binds __0 to the patched method's first argument, so the prefix can reach the
        /// settings. Being void, it never skips the original.
        /// </summary>
        public static void ApplySettings(ref object __0)
        {
        }

        public static void Harmonize(Harmony Patcher)
        {
            // The global:: qualifier picks the game's class over this one of the same name. The
            // lookup requires the non-public instance overload that takes the non-public nested
            // QualityOptions type.
            Patcher.Patch(
                typeof(global::CameraEffects).GetMethod("ApplySettings", BindingFlags.Instance | BindingFlags.NonPublic, null, new Type[] { typeof(global::CameraEffects).GetNestedType("QualityOptions", BindingFlags.NonPublic) }, null),
                new HarmonyMethod(typeof(CameraEffects).GetMethod("ApplySettings")), null, null, new HarmonyMethod(typeof(Plugin).GetMethod("Finalizer")));
        }
    }
}
