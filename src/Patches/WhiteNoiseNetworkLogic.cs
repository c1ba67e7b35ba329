/*
 * Filters incoming chat in ranked matches by role. A monster player never sees CHAT messages from
 * survivors. A survivor player sees them only within 15 units times their Hearing. Every other
 * case passes through, including other message types, messages from the monster and any message
 * when no stage or character is found.
 */
using Milkstone;
using HarmonyLib;
using UnityEngine;

namespace Competitive.Patches {
    public static class WhiteNoiseNetworkLogic {
        [HarmonyPatch(typeof(global::WhiteNoiseNetworkLogic), nameof(global::WhiteNoiseNetworkLogic.AddChatEntry), new System.Type[] { typeof(global::WhiteNoiseNetworkLogic.ChatMsgTypes), typeof(MilkNetworkPlayerBehaviour) })]
        public static bool AddChatEntry(object[] __args) {
            if (!Localizer.Competitive) return true;
            var msgType = (global::WhiteNoiseNetworkLogic.ChatMsgTypes)__args[0];
            var remote = (MilkNetworkPlayerBehaviour)__args[1];
            if (remote.isLocalPlayer) return true;
            if (!BaseStageScript.HasInstance) return true;
            var characterFromSlot = global::StageScript.Instance.GetCharacterFromSlot(remote.slot);
            if (characterFromSlot == null) return true;
            // Message types other than CHAT still get through, and so do messages from
            // non-survivors.
            if (global::StageScript.Instance.LocalCharacter is MonsterController && characterFromSlot.IsSurvivor) {
                if (msgType == global::WhiteNoiseNetworkLogic.ChatMsgTypes.CHAT) return false;
            }
            if (global::StageScript.Instance.LocalCharacter is global::SurvivorController && characterFromSlot.IsSurvivor) {
                // The range grows with the listener's Hearing. With a Hearing of 2, survivor chat
                // from more than 30 units away is dropped.
                if (msgType == global::WhiteNoiseNetworkLogic.ChatMsgTypes.CHAT && Vector3.Distance(global::StageScript.Instance.LocalCharacter.transform.position, characterFromSlot.transform.position) > 15f * (global::StageScript.Instance.LocalCharacter as global::SurvivorController).Data.Hearing) return false;
            }
            return true;
        }
    }
}
