/*
 * Sends the ranked result screen's Continue to the match lobby panel and skips the game's handler.
 */
using HarmonyLib;

namespace Competitive.Patches
{
    public static class RankedResult
    {
        public static bool Continue()
        {
            PanelManager.Instance.Switch("UI/Menu/MatchLobby", true, true);
            return false;
        }
    }
}
