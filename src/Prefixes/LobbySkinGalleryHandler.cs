/*
 * Takes over monster skin selection in the lobby on the host when the host's own selected team is
 * not Monster; otherwise the game's OnSelect runs. An unlocked skin plays its quote, is sent to
 * the server component as the coop monster clothing, is saved as the default, and then the totem
 * gallery opens. A locked skin is shown as locked. Game types and methods are reached by
 * reflection on each call.
 */
using HarmonyLib;
using Milkstone.UnityExtensions;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Competitive.Prefixes
{
    public static class LobbySkinGalleryHandler
    {
        public static void Harmonize(Harmony Patcher)
        {
            Patcher.Patch(
                typeof(global::LobbySkinGalleryHandler).GetMethod("OnSelect"),
                prefix: new HarmonyMethod(typeof(LobbySkinGalleryHandler).GetMethod(nameof(OnSelect))),
                finalizer: new HarmonyMethod(typeof(Plugin).GetMethod(nameof(Plugin.Finalizer)))
            );
        }
        /// <summary>
        /// Unlike the character gallery, __0 indexes ___items directly with no reserved slot. The
        /// item is read before the team checks, so the index is used even when the game's method
        /// ends up handling the selection. Any skin whose Team is not Survivors, including a null
        /// Team, goes on to the host checks.
        /// </summary>
        public static bool OnSelect(List<ClothingDefinition> ___items, int __0, global::LobbySkinGalleryHandler __instance)
        {
            MilkNetworkPlayerBehaviour localPlayer = global::MilkNetworkManager.singleton.LocalPlayer;
            if (localPlayer == null)
            {
                return true;
            }

            var playerBehaviourType = AccessTools.TypeByName("WhiteNoiseNetworkPlayerBehaviour");
            object playerBehaviour = localPlayer.GetComponent(playerBehaviourType);

            Teams? selectedTeam = (Teams?)playerBehaviourType.GetField("selectedTeam", Plugin.All).GetValue(playerBehaviour);

            var clothingDefinition = ___items[__0];

            if (clothingDefinition.Team == Teams.Survivors)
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

            var serverBehaviourType = AccessTools.TypeByName("WhiteNoiseNetworkServerBehaviour");
            // The server component is taken from the network manager's ServerBehaviour object and
            // found by type name.
            object serverBehaviour = global::MilkNetworkManager.singleton.ServerBehaviour.GetComponent(serverBehaviourType);

            // Whether the skin is unlocked is judged from the local player's progress, even though
            // the choice is then sent to the server component.
            if (global::PlayerProgressManager.Instance.IsUnlocked(clothingDefinition))
            {
                typeof(GalleryCharacterSkinHandler).GetMethod("PlayQuote", Plugin.All).Invoke(__instance, new object[] { clothingDefinition });
                serverBehaviourType.GetMethod("SelectCoopMonsterClothing").Invoke(serverBehaviour, new object[] { clothingDefinition });
                typeof(GalleryCharacterSkinHandler).GetMethod("SaveDefaultClothing", Plugin.All).Invoke(__instance, new object[] { clothingDefinition });
                PanelManager.Instance.Push(GalleryListMenu.CreateGalleryList(new global::LobbyTotemHandler()), true, false);
            }
            else
            {
                // ShowItemLocked is fetched from GalleryItemHandler closed over
                // ClothingDefinition, because reflection needs a concrete generic type to find the
                // method.
                typeof(GalleryItemHandler<ClothingDefinition>).GetMethod("ShowItemLocked", Plugin.All).Invoke(__instance, new object[] { clothingDefinition });
            }

            return false;
        }
    }
}
