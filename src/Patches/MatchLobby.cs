/*
 * Ranked lobby patches. Choosing a character withdraws readiness, clears the team and switches to
 * team selection. The ready button's own handler is skipped. The host buttons are adjusted after
 * the original update.
 */
using Competitive.Reflections;
using Milkstone.Game;
using Milkstone.Utils;
using UnityEngine;
using UnityEngine.Networking;

namespace Competitive.Patches
{
    public static class MatchLobby
    {
        public static bool SelectCharacter()
        {
            if (!Localizer.Competitive) return true;

            MilkNetworkPlayerBehaviour player = global::MilkNetworkManager.singleton.LocalPlayer;
            // With no local player the original is still skipped and nothing changes.
            if (player == null) return false;

            // Readiness is withdrawn first, so the player has to ready up again after picking a
            // team.
            player.SendReadyToBeginMessage(false);
            object playerBehaviour = player.GetComponent(Reflections.WhiteNoiseNetworkPlayerBehaviour.whiteNoiseNetworkPlayerBehaviourType);

            if (Localizer.Competitive)
            {
                Reflections.WhiteNoiseNetworkPlayerBehaviour.ClearTeam.Invoke(playerBehaviour, new object[] { });
                PanelManager.Instance.Switch("UI/Menu/LobbySelectTeam", false, true);
            }

            return false;
        }

        public static bool SetAsReady()
        {
            if (Localizer.Competitive) return false;

            return true;
        }

        /// <summary>
        /// Returns nothing, so it cannot skip the original. In ranked play the host gets the level
        /// select button, and everyone sees the ready button instead of start game.
        /// </summary>
        public static void UpdateHostButtons(global::MatchLobby __instance)
        {
            if (Localizer.Competitive)
            {
                if (global::MilkNetworkManager.singleton.IsHost)
                {
                    SceneUtils.GetComponentInChildrenWithSuffix<UIButton>
                        (__instance.gameObject, __instance.SelectLevelButtonTag).gameObject.SetActive(true);
                }

                SceneUtils.GetComponentInChildrenWithSuffix<UIButton>
                    (__instance.gameObject, __instance.StartGameButtonTag).gameObject.SetActive(false);
                SceneUtils.GetComponentInChildrenWithSuffix<UIButton>
                    (__instance.gameObject, __instance.SetAsReadyButtonTag).gameObject.SetActive(true);
            }
        }
    }
}
