/*
 * During a started finale in ranked mode, turns off the finale portal's highlight every update.
 */
using MelonLoader;
using HarmonyLib;
using UnityEngine;

namespace Competitive
{
	public static partial class Patches
	{
		#region Finale

		public static class PlayerCameraEffectsPatch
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
						// A missing portal or highlighter is skipped quietly.
						var portal = StageScript.Instance.FinalePortal;
						if (portal != null)
						{
							var helper = portal.GetComponentInChildren<HighlighterHelper>();
							if (helper != null)
							{
								helper.Off(0.25f);
							}
						}
					}
				}
			}
		}

		#endregion Finale
	}
}
