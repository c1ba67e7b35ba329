/*
 * Filters incoming chat in ranked matches. A creature player never sees survivors' player
 * messages, and survivors only hear other survivors within a range that scales with their hearing.
 */
using MelonLoader;
using HarmonyLib;
using UnityEngine;
using UnityEngine.Networking;

namespace Competitive
{
	public static partial class Patches
	{
		#region Chat

		public static class WhiteNoiseNetworkLogicPatch
		{
			public static bool AddChatEntry(object[] __args)
			{
				if (!Localizer.Ranked) { return true; }

				var type = (WhiteNoiseNetworkLogic.ChatMsgTypes)__args[0];
				var sender = (MilkNetworkPlayerBehaviour)__args[1];

				// The player's own messages and anything received outside a stage are always
				// shown.
				if (sender.isLocalPlayer) { return true; }
				if (!BaseStageScript.HasInstance) { return true; }

				var other = StageScript.Instance.GetCharacterFromSlot(sender.slot);

				if (other == null) { return true; }

				if (StageScript.Instance.LocalCharacter is MonsterController
					&& other.IsSurvivor)
				{
					if (type == WhiteNoiseNetworkLogic.ChatMsgTypes.Player) { return false; }
				}

				if (StageScript.Instance.LocalCharacter is SurvivorController
					&& other.IsSurvivor)
				{
					// A survivor only hears another survivor's player message within 15 × Hearing
					// units. For example, Hearing 2 gives 30 units.
					if (type == WhiteNoiseNetworkLogic.ChatMsgTypes.Player
						&& Vector3.Distance(StageScript.Instance.LocalCharacter.transform.position, other.transform.position) > 15.0f * ((SurvivorController)StageScript.Instance.LocalCharacter).Data.Hearing)
					{ return false; }
				}

				return true;
			}
		}

		#endregion Chat
	}
}
