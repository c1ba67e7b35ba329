/*
 * In competitive mode, this replaces the lobby player tag's per-frame Update. It hides the tag,
 * clears its icon text and only refreshes the online state. The tag type is found by name, and its
 * updateOnline method is also patched with this class's method of the same name.
 */
using HarmonyLib;
using Milkstone.UnityExtensions;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;

namespace Competitive.Prefixes
{
    public static partial class LobbyPlayerTag
    {
        public static void Harmonize(Harmony Patcher)
        {
            Patcher.Patch(
                AccessTools.TypeByName("LobbyPlayerTag").GetMethod("Update", Plugin.All),
                prefix: new HarmonyMethod(typeof(LobbyPlayerTag).GetMethod(nameof(Update))),
                finalizer: new HarmonyMethod(typeof(Plugin).GetMethod(nameof(Plugin.Finalizer)))
            );
            Patcher.Patch(
                AccessTools.TypeByName("LobbyPlayerTag").GetMethod("updateOnline", Plugin.All),
                prefix: new HarmonyMethod(typeof(LobbyPlayerTag).GetMethod("updateOnline")),
                finalizer: new HarmonyMethod(typeof(Plugin).GetMethod(nameof(Plugin.Finalizer)))
            );
        }
        public static bool Update(object __instance, ref StringBuilder ___iconBuilder, ref float ___lastAlpha, MilkUIButtonController ___mbc, ref UIWidget ___widget)
        {
            if (!Localizer.Competitive)
            {
                return true;
            }

            // Alpha is zeroed before updateOnline runs and lastAlpha is read after it, so whatever
            // alpha updateOnline leaves is the one recorded.
            ___widget.alpha = 0;
            ___iconBuilder.Length = 0;

            // updateOnline is only called while a network manager exists.
            if (global::MilkNetworkManager.singleton != null)
            {
                Reflections.LobbyPlayerTag.updateOnline.Invoke(__instance, new object[0]);
            }

            ___lastAlpha = ___widget.alpha;


            return false;
        }
    }
}
