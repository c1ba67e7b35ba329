/*
 * Takes over the lobby's Monster-team character gallery on the host when the host's own selected
 * team is not Monster; otherwise the game's OnSelect runs. Slot 0 clears the saved character and
 * returns to the match lobby. Other slots save the chosen character and open its skin gallery, or
 * show it as locked if it is not unlocked. Private gallery methods are called by reflection on
 * their declaring type.
 */
using HarmonyLib;
using Milkstone.UnityExtensions;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Competitive.Prefixes
{
    public static class LobbyGalleryHandler
    {
        public static void Harmonize(Harmony Patcher)
        {
            Patcher.Patch(
                typeof(global::LobbyGalleryHandler).GetMethod("OnSelect"),
                prefix: new HarmonyMethod(typeof(LobbyGalleryHandler).GetMethod(nameof(OnSelect))),
                finalizer: new HarmonyMethod(typeof(Plugin).GetMethod(nameof(Plugin.Finalizer)))
            );
        }
        /// <summary>
        /// ___items is the gallery's private item list and __0 is the selected slot. The game's
        /// method runs unless there is a local player, the gallery is for the Monster team, this
        /// client is the host and its selectedTeam is not Monster.
        /// </summary>
        public static bool OnSelect(ref List<CharacterDefinition> ___items, int __0, global::LobbyGalleryHandler __instance)
        {
            MilkNetworkPlayerBehaviour localPlayer = global::MilkNetworkManager.singleton.LocalPlayer;
            if (localPlayer == null)
            {
                return true;
            }

            var playerBehaviourType = AccessTools.TypeByName("WhiteNoiseNetworkPlayerBehaviour");
            object playerBehaviour = localPlayer.GetComponent(playerBehaviourType);

            // selectedTeam is a private nullable field on the player's network component, which is
            // found by type name on each call.
            Teams? selectedTeam = (Teams?)playerBehaviourType.GetField("selectedTeam", Plugin.All).GetValue(playerBehaviour);

            if (__instance.Team != Teams.Monster)
            {
                return true;
            }

            if (!global::MilkNetworkManager.singleton.IsHost)
            {
                return true;
            }

            if (selectedTeam == Teams.Monster)
            {
                return true;
            }

            if (__0 > 0)
            {
                // Slot numbers are shifted by one because slot 0 is the no-character entry, so
                // slot 3 picks items[2].
                var characterDefinition = ___items[__0 - 1];

                if (global::PlayerProgressManager.Instance.IsUnlocked(characterDefinition))
                {
                    typeof(GalleryCharacterHandler).GetMethod("SaveDefaultCharacter", Plugin.All).Invoke(__instance, new object[] { characterDefinition });
                    PanelManager.Instance.Push(GalleryListMenu.CreateGalleryList(new global::LobbySkinGalleryHandler(characterDefinition)), true, false);
                }
                else
                {
                    typeof(GalleryCharacterHandler).GetMethod("ShowItemLocked", Plugin.All).Invoke(__instance, new object[] { characterDefinition });
                }
            }
            else
            {
                // Saving null stores no default character before the match lobby panel replaces
                // the gallery.
                typeof(GalleryCharacterHandler).GetMethod("SaveDefaultCharacter", Plugin.All).Invoke(__instance, new object[] { null });
                PanelManager.Instance.EndFade(PanelManager.EndFadeOptions.None);
                PanelManager.Instance.Switch("UI/Menu/MatchLobby", true, true);
            }

            return false;
        }
    }
}
