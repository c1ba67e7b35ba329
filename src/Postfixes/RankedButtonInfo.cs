/*
 * When the ranked button info panel is enabled, its survivor and monster labels are rewritten as
 * "RANK" followed by a value derived from the player's stored ranks.
 */
using HarmonyLib;
using Milkstone.Utils;

namespace Competitive.Postfixes
{
    public static class RankedButtonInfo
    {
        public static void Harmonize(Harmony Patcher) => Patcher.Patch(AccessTools.TypeByName("RankedButtonInfo").GetMethod("OnEnable", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance), postfix: new HarmonyMethod(typeof(RankedButtonInfo).GetMethod("OnEnable")), finalizer: new HarmonyMethod(typeof(Plugin).GetMethod("Finalizer")));

        public static void OnEnable(object __instance)
        {
            var survivorLabel = SceneUtils.GetComponentInChildrenWithSuffix<UILabel>(((UnityEngine.Component)__instance).gameObject, "RankedSurvivor", false);
            var monsterLabel = SceneUtils.GetComponentInChildrenWithSuffix<UILabel>(((UnityEngine.Component)__instance).gameObject, "RankedMonster", false);
            // Each stored rank is offset by 1000 before Rank.Calculate is called, so a
            // SurvivorRank of 1250 passes 250. Only the first element of the result is shown.
            survivorLabel.text = string.Format("RANK {0}", Rank.Calculate(PlayerProgressManager.Instance.SurvivorRank - 1000)[0]);
            monsterLabel.text = string.Format("RANK {0}", Rank.Calculate(PlayerProgressManager.Instance.MonsterRank - 1000)[0]);
        }
    }
}
