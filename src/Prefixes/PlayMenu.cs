/*
 * Prefixes the play menu's button handlers so that only the ranked button turns on the competitive
 * localization, and only after the installed plugin version matches the one a remote server lists.
 * The other four handlers call Localizer.Unlocalize and let the original run. RankedButtonClick
 * downloads a text list and looks for a line whose part before '#' equals the plugin GUID, then
 * compares the part after '#' with the plugin version. A failed download or a mismatch sets
 * Plugin.Instance.Outdated, so later clicks go straight to the old play menu without contacting
 * the server again.
 */
using HarmonyLib;
using UnityEngine;

namespace Competitive.Prefixes
{
    public static class PlayMenu
    {
        /// <summary>
        /// Returning true lets the game's own handler run after the localization has been reset.
        /// </summary>
        public static bool CustomGameButtonClick()
        {
            Localizer.Unlocalize();
            return true;
        }
        public static bool FindGamesButtonClick()
        {
            Localizer.Unlocalize();
            return true;
        }

        /// <summary>
        /// Every handler is public, so GetMethod finds it without flags, and all five patches share
        /// the plugin finalizer.
        /// </summary>
        public static void Harmonize(Harmony Patcher)
        {
            Patcher.Patch(
                original: typeof(global::PlayMenu).GetMethod(nameof(global::PlayMenu.CustomGameButtonClick)),
                prefix: new HarmonyMethod(typeof(PlayMenu).GetMethod(nameof(CustomGameButtonClick))),
                finalizer: new HarmonyMethod(typeof(Plugin).GetMethod(nameof(Plugin.Finalizer)))
            );
            Patcher.Patch(
                original: typeof(global::PlayMenu).GetMethod(nameof(global::PlayMenu.FindGamesButtonClick)),
                prefix: new HarmonyMethod(typeof(PlayMenu).GetMethod(nameof(FindGamesButtonClick))),
                finalizer: new HarmonyMethod(typeof(Plugin).GetMethod(nameof(Plugin.Finalizer)))
            );
            Patcher.Patch(
                original: typeof(global::PlayMenu).GetMethod(nameof(global::PlayMenu.QuickPlayButtonClick)),
                prefix: new HarmonyMethod(typeof(PlayMenu).GetMethod(nameof(QuickPlayButtonClick))),
                finalizer: new HarmonyMethod(typeof(Plugin).GetMethod(nameof(Plugin.Finalizer)))
            );
            Patcher.Patch(
                original: typeof(global::PlayMenu).GetMethod(nameof(global::PlayMenu.RankedButtonClick)),
                prefix: new HarmonyMethod(typeof(PlayMenu).GetMethod(nameof(RankedButtonClick))),
                finalizer: new HarmonyMethod(typeof(Plugin).GetMethod(nameof(Plugin.Finalizer)))
            );
            Patcher.Patch(
                original: typeof(global::PlayMenu).GetMethod(nameof(global::PlayMenu.StartSoloGameButtonClick)),
                prefix: new HarmonyMethod(typeof(PlayMenu).GetMethod(nameof(StartSoloGameButtonClick))),
                finalizer: new HarmonyMethod(typeof(Plugin).GetMethod(nameof(Plugin.Finalizer)))
            );
        }

        public static bool QuickPlayButtonClick()
        {
            Localizer.Unlocalize();
            return true;
        }

        public static bool RankedButtonClick()
        {
            // Outdated is never cleared in this class, so once it is set every ranked click shows
            // the old menu.
            if (Plugin.Instance.Outdated)
            {
                PanelManager.Instance.Push("UI/Menu/PlayMenuOld", true);
                return false;
            }

            // The empty loop waits in place until the request finishes, and the response is read
            // only after isDone.
            using (WWW www = new WWW("http://dalrobex.com"))
            {
                while (!www.isDone);

                // Any download error is treated the same as an outdated version, with a different
                // message.
                if (!string.IsNullOrEmpty(www.error))
                {
                    Plugin.Instance.Outdated = true;
                    PanelManager.Instance.Push("UI/Menu/PlayMenuOld", true);
                    PanelManager.Instance.ShowMessageBox("UNAVAILABLE", "The update server is currently down for maintenance.\nContact @dalrobex on Discord for more information.", true);
                    return false;
                }

                // Each line is expected in the form "guid#version". A line equal to the GUID but
                // lacking '#' would make Split('#')[1] throw, and the finalizer receives that
                // exception.
                string[] plugins = www.text.Split('\n');

                for (int i = 0; i < plugins.Length; i++)
                {
                    if (plugins[i].Split('#')[0] == Plugin.Instance.Info.Metadata.GUID)
                    {
                        // This is an exact string match against Version.ToString(), so "1.0" and
                        // "1.0.0" count as different versions.
                        if (plugins[i].Split('#')[1] != Plugin.Instance.Info.Metadata.Version.ToString())
                        {
                            Plugin.Instance.Outdated = true;
                            PanelManager.Instance.Push("UI/Menu/PlayMenuOld", true);
                            PanelManager.Instance.ShowMessageBox("VERSION MISMATCH", "You are not using the latest version of competitive.\nPlease download the latest version from my website.\n@dalrobex.com", true);
                            return false;
                        }

                        // Only a matching line switches on the competitive localization before the
                        // original ranked handler runs.
                        Localizer.Localize();
                        return true;
                    }
                }
            }

            // If no line names this plugin, the original ranked handler runs without Localize
            // being called and with Outdated unchanged.
            return true;
        }

        public static bool StartSoloGameButtonClick()
        {
            Localizer.Unlocalize();
            return true;
        }
    }
}
