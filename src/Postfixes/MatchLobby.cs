/*
 * After the lobby refreshes its host buttons, the host shows the creature-select button only while
 * no player has picked the survivor team. It also repurposes the level-select button as a
 * creature-select button by keeping it visible and relabelling it. On clients, the buttons stay as
 * the original method set them.
 */
using HarmonyLib;
using Milkstone.Utils;

namespace Competitive.Postfixes
{
    public static class MatchLobby
    {
        public static void Harmonize(Harmony Patcher) => Patcher.Patch(typeof(global::MatchLobby).GetMethod("UpdateHostButtons", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance), postfix: new HarmonyMethod(typeof(MatchLobby).GetMethod("UpdateHostButtons")), finalizer: new HarmonyMethod(typeof(Plugin).GetMethod("Finalizer")));

        public static void UpdateHostButtons(ref UIButton ___selectCreatureButton, global::MatchLobby __instance)
        {
            if (MilkNetworkManager.singleton.IsHost)
            {
                bool active = true;
                foreach (MilkNetworkPlayerBehaviour item in MilkNetworkManager.singleton.PlayerList)
                {
                    // The behaviour type and its private selectedTeam field are found by
                    // reflection. The field is a nullable Teams, so a player who has made no
                    // choice yet does not count as a survivor.
                    object behaviour = item.GetComponent(AccessTools.TypeByName("WhiteNoiseNetworkPlayerBehaviour"));
                    if ((Teams?)behaviour.GetType().GetField("selectedTeam", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(behaviour) == Teams.Survivors)
                    {
                        // One survivor pick is enough to hide the creature button, so the loop
                        // stops at the first one.
                        active = false; break;
                    }
                }

                SceneUtils.GetComponentInChildrenWithSuffix<UIButton>(__instance.gameObject, __instance.SelectCreatureButtonTag, true).gameObject.SetActive(active);
                SceneUtils.GetComponentInChildrenWithSuffix<UIButton>(__instance.gameObject, __instance.SelectLevelButtonTag, true).gameObject.SetActive(true);
                SceneUtils.GetComponentInChildrenWithSuffix<UIButton>(__instance.gameObject, __instance.SelectLevelButtonTag, true).gameObject.GetComponentInChildren<UILabel>().text = "Select Creature";
            }
        }
    }
}
