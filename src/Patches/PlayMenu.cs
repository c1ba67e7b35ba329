/*
 * Gates the ranked button behind a version check and switches localization between ranked and
 * normal menus. Developers skip the check. Once a check finds the mod out of date, later clicks
 * show the message without asking the server again.
 */
using HarmonyLib;
using System;

namespace Competitive.Patches
{
    public static class PlayMenu
    {
        public static bool RankedButtonClick()
        {
            // Localization switches before any check, so it happens even when the menu is then
            // refused.
            Localizer.Localize();
            if (Competitive.Instance.IsDeveloper) return true;
            if (Global.IsOutdated)
            {
                PanelManager.Instance.Push("UI/Menu/PlayMenuOld", true);
                PanelManager.Instance.ShowMessageBox("UNAVAILABLE", "You are not using the latest version of competitive. Please download the latest update from https://competitive-mod.example/wn2/competitive.", true);
                return false;
            }
            else
            {
                string url = "http://competitive-mod.example";
                // The request is synchronous, so the click waits on the server's reply.
                System.Net.HttpWebRequest request = System.Net.WebRequest.Create(url) as System.Net.HttpWebRequest;
                request.Method = "GET";
                try
                {
                    using (System.Net.HttpWebResponse response = request.GetResponse() as System.Net.HttpWebResponse)
                    {
                        using (System.IO.StreamReader reader = new System.IO.StreamReader(response.GetResponseStream()))
                        {
                            string hash = reader.ReadToEnd();
                            // A reply equal to the loaded assembly's hash, or an empty reply, lets
                            // the ranked menu open.
                            if (hash == Competitive.Instance.MelonAssembly.Hash || hash == "")
                            {
                                return true;
                            }
                            else
                            {
                                Global.IsOutdated = true;
                                PanelManager.Instance.Push("UI/Menu/PlayMenuOld", true);
                                PanelManager.Instance.ShowMessageBox("UNAVAILABLE", "You are not using the latest version of competitive. Please download the latest update from https://competitive-mod.example/wn2/competitive.", true);
                                return false;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Network or read errors are logged and the menu still opens.
                    Competitive.Instance.LoggerInstance.Error(ex);
                }
                return true;
            }
        }

        /// <summary>
        /// Any other menu button restores the normal localization and runs the game's handler.
        /// </summary>
        public static bool GenericButtonClick()
        {
            Localizer.Unlocalize();
            return true;
        }
    }
}
