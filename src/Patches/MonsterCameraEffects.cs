/*
 * Hides survivor outline highlights from the monster side during the ranked finale, so survivors
 * can't be spotted through walls. It runs only while a stage exists and the finale is in game. It
 * skips dead or marked survivors and those with no highlighter.
 */
using HarmonyLib;
using UnityEngine;

namespace Competitive.Patches
{
    public static class MonsterCameraEffects
    {
        public static void Update()
        {
            if (!Localizer.Competitive) return;
            if (BaseStageScript.HasInstance)
            {
                if (global::StageScript.Instance.IsFinale && global::StageScript.Instance.State == global::StageScript.StageState.InGame)
                {
                    foreach (global::SurvivorController survivor in global::StageScript.Instance.Survivors)
                    {
                        HighlighterHelper highlighter = survivor.GetComponentInChildren<HighlighterHelper>();
                        if (highlighter == null) continue;
                        if (survivor.Data.IsAlive && !survivor.Data.IsMarked)
                        {
                            if (survivor.Data.FlashlightOn)
                            {
                                float distance = Vector3.Distance(survivor.transform.position, global::StageScript.Instance.Monster.transform.position);
                                // A survivor with a lit flashlight stays outlined only at middle
                                // range. Example: at distance 10 with Stealth 3 and Instinct 2,
                                // the score is 10*3/2 = 15, which reaches 15, so the outline turns
                                // off. Under 5 units it is also turned off.
                                if (distance * (float)survivor.Data.Stealth / (float)global::StageScript.Instance.Monster.Data.Instinct >= 15.0f || distance < 5.0f)
                                {
                                    highlighter.Off(0.25f);
                                }
                            }
                            else
                            {
                                // A survivor with the flashlight off is never outlined.
                                highlighter.Off(0.25f);
                            }
                        }
                    }
                }
            }
        }
    }
}
