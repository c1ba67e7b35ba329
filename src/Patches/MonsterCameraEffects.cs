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
                    foreach (global::SurvivorController surv in global::StageScript.Instance.Survivors)
                    {
                        HighlighterHelper attn = surv.GetComponentInChildren<HighlighterHelper>();
                        if (attn == null) continue;
                        if (surv.Data.IsAlive && !surv.Data.IsMarked)
                        {
                            if (surv.Data.FlashlightOn)
                            {
                                float num = Vector3.Distance(surv.transform.position, global::StageScript.Instance.Monster.transform.position);
                                // A survivor with a lit flashlight stays outlined only at middle
                                // range. Example: at distance 10 with Stealth 3 and Instinct 2,
                                // the score is 10*3/2 = 15, which reaches 15, so the outline turns
                                // off. Under 5 units it is also turned off.
                                if (num * (float)surv.Data.Stealth / (float)global::StageScript.Instance.Monster.Data.Instinct >= 15.0f || num < 5.0f)
                                {
                                    attn.Off(0.25f);
                                }
                            }
                            else
                            {
                                // A survivor with the flashlight off is never outlined.
                                attn.Off(0.25f);
                            }
                        }
                    }
                }
            }
        }
    }
}
