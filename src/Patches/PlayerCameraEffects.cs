/*
 * During the ranked finale, while in game, turns off the finale portal's highlight each update. It
 * does nothing when no portal or highlighter exists.
 */
using HarmonyLib;
using UnityEngine;

namespace Competitive.Patches
{
    public static class PlayerCameraEffects
    {
        public static void Update()
        {
            if (!Localizer.Competitive) return;
            if (BaseStageScript.HasInstance)
            {
                if (global::StageScript.Instance.IsFinale && global::StageScript.Instance.State == global::StageScript.StageState.InGame)
                {
                    GameObject portal = global::StageScript.Instance.FinalePortal;
                    if (portal == null) return;
                    HighlighterHelper highlighter = portal.GetComponentInChildren<HighlighterHelper>();
                    if (highlighter != null) highlighter.Off(0.25f);
                }
            }
        }
    }
}
