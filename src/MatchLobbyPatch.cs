/*
 * In ranked lobbies, turns off the set-as-ready action and changes which host buttons are visible.
 */
using HarmonyLib;
using MelonLoader;

namespace Competitive
{
	public static partial class Patches
	{
		public static class MatchLobbyPatch
		{
			public static bool SetAsReady()
			{
				if (Localizer.Ranked) { return false;  }

				return true;
			}

			/// <summary>
			/// After the host buttons update, only the host gets the level selector. Every player
			/// has the start button hidden and the ready button shown.
			/// </summary>
			public static void UpdateHostButtons(MatchLobby __instance)
			{
				if (Localizer.Ranked)
				{
					if (MilkNetworkManager.singleton.IsHost)
					{
						Milkstone.Utils.SceneUtils.GetComponentInChildrenWithSuffix<UIButton>(__instance.gameObject, __instance.SelectLevelButtonTag, true).gameObject.SetActive(true);
					}

					Milkstone.Utils.SceneUtils.GetComponentInChildrenWithSuffix<UIButton>(__instance.gameObject, __instance.StartGameButtonTag, true).gameObject.SetActive(false);
					Milkstone.Utils.SceneUtils.GetComponentInChildrenWithSuffix<UIButton>(__instance.gameObject, __instance.SetAsReadyButtonTag, true).gameObject.SetActive(true);
				}
			}
		}
	}
}
