/*
 * In ranked play the lobby player tag is reset each frame. Widget alpha goes to 0 and the icon
 * text is emptied. The private online update runs only while a network manager exists, and
 * whatever alpha it leaves is stored as the last alpha.
 */
using System.Text;
using Competitive.Reflections;
using Milkstone.Local;

namespace Competitive.Patches
{
    public static class LobbyPlayerTag
    {
        public static bool Update(object __instance, ref StringBuilder ___iconBuilder, ref float ___lastAlpha, MilkUIButtonController ___mbc, ref UIWidget ___widget)
        {
            if (!Localizer.Competitive) return true;

            ___widget.alpha = 0;
            ___iconBuilder.Length = 0;

            if (global::MilkNetworkManager.singleton != null)
            {
                Reflections.LobbyPlayerTag.updateOnline.Invoke(__instance, new object[] {});
            }

            ___lastAlpha = ___widget.alpha;

            return false;
        }
    }
}
