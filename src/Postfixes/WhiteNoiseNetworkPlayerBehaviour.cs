/*
 * After a team-selection command is sent, the lobby's private UpdateHostButtons is invoked by
 * reflection. The MatchLobby postfix then reruns, so the creature button follows the new team
 * choice.
 */
using HarmonyLib;
using UnityEngine;

namespace Competitive.Postfixes
{
    public static class WhiteNoiseNetworkPlayerBehaviour
    {
        public static void Harmonize(Harmony Patcher) => Patcher.Patch(AccessTools.TypeByName("WhiteNoiseNetworkPlayerBehaviour").GetMethod("CallCmdSelectTeam"), postfix: new HarmonyMethod(typeof(WhiteNoiseNetworkPlayerBehaviour).GetMethod("CallCmdSelectTeam")), finalizer: new HarmonyMethod(typeof(Plugin).GetMethod("Finalizer")));

        public static void CallCmdSelectTeam()
        {
            var lobbyMenu = Object.FindObjectOfType<global::MatchLobby>();
            lobbyMenu.GetType().GetMethod("UpdateHostButtons", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(lobbyMenu, new object[0]);
        }
    }
}
