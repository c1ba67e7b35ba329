/*
 * Skips the ranked result screen's private Continue handler and always switches straight to the
 * main menu. The result type is resolved by name when Harmonize runs.
 */
using HarmonyLib;
using System.Reflection;
using UnityEngine;

namespace Competitive.Prefixes
{
    public static class RankedResult
    {
        public static bool Continue()
        {
            PanelManager.Instance.Switch("UI/Menu/MainMenu", true, true);
            // Returning false means the original Continue never runs.
            return false;
        }
        public static void Harmonize(Harmony Patcher)
        {
            var rankedResultType = HarmonyLib.AccessTools.TypeByName("RankedResult");
            Patcher.Patch(
                original: rankedResultType.GetMethod("Continue", BindingFlags.Instance | BindingFlags.NonPublic),
                prefix: new HarmonyMethod(typeof(RankedResult).GetMethod(nameof(Continue))),
                finalizer: new HarmonyMethod(typeof(Plugin).GetMethod(nameof(Plugin.Finalizer)))
            );
        }
    }
}
