/*
 * Filters incoming general chat while the competitive localization is active. A monster player
 * sees no general chat from survivors. A survivor sees none from another survivor who is farther
 * away than fifteen times its own Hearing value. Every other case, including the player's own
 * messages and chat outside a stage, goes through to the original.
 */
using HarmonyLib;
using UnityEngine;

namespace Competitive.Prefixes
{
    public static class WhiteNoiseNetworkLogic
    {
        public static bool AddChatEntry(object[] __args)
        {
            if (!Localizer.Competitive)
            {
                return true;
            }

            // The arguments follow the patched overload's order: message type, sending player,
            // then the text.
            var messageType = (global::WhiteNoiseNetworkLogic.ChatMsgTypes)__args[0];
            var player = (MilkNetworkPlayerBehaviour)__args[1];

            if (player.isLocalPlayer)
            {
                return true;
            }
            if (!BaseStageScript.HasInstance)
            {
                return true;
            }
            // The sender's character is looked up by network slot, and if none is found the
            // message is shown.
            EntityController characterFromSlot = global::StageScript.Instance.GetCharacterFromSlot(player.slot);
            if (characterFromSlot == null)
            {
                return true;
            }
            if (global::StageScript.Instance.LocalCharacter is MonsterController && characterFromSlot.IsSurvivor && messageType == global::WhiteNoiseNetworkLogic.ChatMsgTypes.GeneralChat)
            {
                return false;
            }
            // For example, with Hearing 2 the cutoff is 30 units, so a survivor 31 units away is
            // dropped and one exactly 30 units away is kept.
            if (global::StageScript.Instance.LocalCharacter is SurvivorController && characterFromSlot.IsSurvivor && messageType == global::WhiteNoiseNetworkLogic.ChatMsgTypes.GeneralChat && Vector3.Distance(global::StageScript.Instance.LocalCharacter.transform.position, characterFromSlot.transform.position) > 15f * (float)((SurvivorController)global::StageScript.Instance.LocalCharacter).Data.Hearing)
            {
                return false;
            }

            return true;
        }
        public static void Harmonize(Harmony Patcher)
        {
            // Listing the exact parameter types selects this one AddChatEntry overload.
            Patcher.Patch(
                original: typeof(global::WhiteNoiseNetworkLogic).GetMethod("AddChatEntry", new System.Type[] { typeof(global::WhiteNoiseNetworkLogic.ChatMsgTypes), typeof(MilkNetworkPlayerBehaviour), typeof(string) }),
                prefix: new HarmonyMethod(typeof(WhiteNoiseNetworkLogic).GetMethod(nameof(AddChatEntry))),
                finalizer: new HarmonyMethod(typeof(Plugin).GetMethod(nameof(Plugin.Finalizer)))
            );
        }
    }
}
