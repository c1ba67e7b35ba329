/*
 * Hides the local player's level-progress bar once the level reaches the 1000 cap set by the
 * experience patch, and leaves it shown below that. Each missing piece returns early.
 */
using HarmonyLib;
using UnityEngine;

namespace Competitive.Patches
{
    public static class PlayerTag
    {
        public static void updateLocalLevel(global::PlayerTag __instance)
        {
            if (__instance == null) return;
            if (__instance.LevelProgress == null) return;
            if (__instance.LevelProgress.gameObject == null) return;
            if (global::PlayerProgressManager.Instance == null) return;
            __instance.LevelProgress.gameObject.SetActive(global::PlayerProgressManager.Instance.PlayerLevel != 1000);
        }
    }
}
