/*
 * Redirects the lobby totem picker for a host on the monster side. The pick is saved as the
 * default, sent to the WhiteNoise server behaviour as the co-op totem, and the lobby panel is
 * reopened. OnSelect is a Harmony prefix that returns true, letting the original run, when there
 * is no local player, the player is not host, or survivors are selected.
 */
using System.Collections.Generic;
using System.Reflection;

using HarmonyLib;

using UnityEngine;
using Milkstone.Utils.UI;

namespace Competitive.Prefixes
{
  public static class LobbyTotemHandler
  {
    /// <summary>
    /// Registers OnSelect as a prefix on the game's LobbyTotemHandler.OnSelect, with
    /// Plugin.Finalizer as the finalizer.
    /// </summary>
    public static void Harmonize(Harmony Patcher)
    {
      Patcher.Patch(
        typeof(global::LobbyTotemHandler).GetMethod("OnSelect"),
        new HarmonyMethod(typeof(LobbyTotemHandler).GetMethod("OnSelect")),
        null,
        null,
        new HarmonyMethod(typeof(Plugin).GetMethod("Finalizer")));
    }

    /// <summary>
    /// ___items is the handler's private items list. __0 and __1 are the original's first two
    /// arguments, and __1 is passed on unchanged to SaveDefaultTotem and SelectCoopTotem.
    /// </summary>
    public static bool OnSelect(List<TotemDefinition> ___items, int __0, int __1, global::LobbyTotemHandler __instance)
    {
      global::MilkNetworkPlayerBehaviour localPlayer = global::MilkNetworkManager.singleton.LocalPlayer;
      if (localPlayer == null)
      {
        return true;
      }
      if (!global::MilkNetworkManager.singleton.IsHost)
      {
        return true;
      }
      object playerBehaviour = localPlayer.GetComponent(AccessTools.TypeByName("WhiteNoiseNetworkPlayerBehaviour"));
      Teams? selectedTeam = (Teams?)playerBehaviour.GetType().GetField("selectedTeam", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(playerBehaviour);
      object serverBehaviour = global::MilkNetworkManager.singleton.ServerBehaviour.GetComponent(AccessTools.TypeByName("WhiteNoiseNetworkServerBehaviour"));
      // A null selectedTeam compares unequal to Survivors, so a host with no team chosen is handled
      // as picking for the monster side.
      if (selectedTeam == Teams.Survivors)
      {
        return true;
      }
      // Index 0 is the empty entry and items start at index 1, so __0 = 3 selects ___items[2].
      if (__0 > 0)
      {
        TotemDefinition totem = ___items[__0 - 1];
        if (global::PlayerProgressManager.Instance.IsUnlocked(totem))
        {
          typeof(GalleryTotemHandler).GetMethod("SaveDefaultTotem", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(__instance, new object[] { totem, __1 });
          serverBehaviour.GetType().GetMethod("SelectCoopTotem").Invoke(serverBehaviour, new object[] { totem, __1 });
          PanelManager.Instance.Switch("UI/Menu/MatchLobby", true, true);
        }
        else
        {
          // For a locked totem, only the locked notice is shown: nothing is saved and the panel is
          // not switched.
          typeof(GalleryTotemHandler).GetMethod("ShowItemLocked", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(__instance, new object[] { totem });
        }
      }
      else
      {
        // Clearing the choice sends null and 0 both to the saved default and to the server.
        typeof(GalleryTotemHandler).GetMethod("SaveDefaultTotem", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(__instance, new object[] { null, 0 });
        serverBehaviour.GetType().GetMethod("SelectCoopTotem").Invoke(serverBehaviour, new object[] { null, 0 });
      }
      return false;
    }
  }
}
