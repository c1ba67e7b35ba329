using HarmonyLib;
using System;
using System.Reflection;
using System.Text;
using UnityEngine;

namespace Competitive
{
	public static partial class Patches
	{
		public static class LobbyPlayerTagPatch
		{
			private static float UpdateTimer;

			public static void Awake()
			{
				UpdateTimer = 0.0f;
			}

			/// <summary>
			/// Updates the lobby tag at most every 0.1 s. The timer is static, so all tags share
			/// it.
			/// </summary>
			public static bool Update
			(
				object __instance,
				ref StringBuilder ___iconBuilder,
				ref float ___lastAlpha,
				MilkUIButtonController ___mbc,
				ref UIWidget ___widget)
			{
				if (!Localizer.Ranked) { return true; }

				UpdateTimer -= Time.deltaTime;
				if (UpdateTimer > 0f)
				{
					return false;
				}

				UpdateTimer = 0.1f;
				// Alpha is reset to 0 here. updateOnline is expected to raise it again.
				___widget.alpha = 0;

				___iconBuilder.Length = 0;

				if (MilkNetworkManager.singleton != null)
				{
					Type type = AccessTools.TypeByName("LobbyPlayerTag");
					var updateOnline = type.GetMethod("updateOnline", BindingFlags.NonPublic | BindingFlags.Instance);

					updateOnline.Invoke(__instance, new object[0]);
				}

				___lastAlpha = ___widget.alpha;

				return false;
			}


		public static class PlayerTagPatch
		{
			public static void updateLocalLevel(PlayerTag __instance)
			{
				if (__instance == null) return;
				if (__instance.LevelProgress == null) return;
				if (__instance.LevelProgress.gameObject == null) return;
				if (PlayerProgressManager.Instance == null) return;

				// The level progress bar is hidden at exactly level 1000.
				__instance.LevelProgress.gameObject.SetActive(PlayerProgressManager.Instance.PlayerLevel != 1000);
			}
		}
	}
}
