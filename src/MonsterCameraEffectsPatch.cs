/*
 * During a started finale in ranked mode, turns off highlight outlines on living, unmarked
 * survivors who are hidden by distance, stealth and creature instinct, or whose flashlight is off,
 * or who are very close.
 */
using MelonLoader;
using HarmonyLib;
using UnityEngine;

namespace Competitive
{
	public static partial class Patches
	{
		#region Finale

		public static class MonsterCameraEffectsPatch
		{
			public static void Update()
			{
				if (!Localizer.Ranked) { return; }

				if (BaseStageScript.HasInstance)
				{
					if (
						StageScript.Instance.IsFinale
						&& StageScript.Instance.State == StageScript.StageState.Started)
					{
						foreach (var survivor in StageScript.Instance.Survivors)
						{
							var helper = survivor.GetComponentInChildren<HighlighterHelper>();

							if (helper == null) { continue; }

							if (survivor.Data.IsAlive && !survivor.Data.IsMarked)
							{
								if (survivor.Data.FlashlightOn)
								{
									float distance = Vector3.Distance(survivor.transform.position, StageScript.Instance.Monster.transform.position);

									// A lit survivor stays outlined only while distance × Stealth
									// / Instinct is under 15 and they are at least 5 units away.
									// For example, 10 × 3 / 2 = 15 turns the outline off.
									if (distance * survivor.Data.Stealth / StageScript.Instance.Monster.Data.Instinct >= 15.0f
										|| distance < 5f)
									{
										helper.Off(0.25f);
									}
								} else
								{
									helper.Off(0.25f);
								}
							}
						}
					}
				}
			}
		}

		#endregion Finale
	}
}
