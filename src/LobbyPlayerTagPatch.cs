using HarmonyLib;
using System;
using System.Reflection;
using System.Text;
using UnityEngine;

namespace Competitive
{
	public static partial class Patches
	{
		public static class LobbyPlayerTagPatch
		{
			private static float UpdateTimer;

			public static void Awake()
			{
				UpdateTimer = 0.0f;
			}

			/// <summary>
			/// Updates the lobby tag at most every 0.1 s. The timer is static, so all tags share
			/// it.
			/// </summary>
			public static bool Update
			(
				object __instance,
				ref StringBuilder ___iconBuilder,
				ref float ___lastAlpha,
				MilkUIButtonController ___mbc,
				ref UIWidget ___widget)
			{
				if (!Localizer.Ranked) { return true; }

				UpdateTimer -= Time.deltaTime;
				if (UpdateTimer > 0f)
				{
					return false;
				}

				UpdateTimer = 0.1f;
				// Alpha is reset to 0 here. updateOnline is expected to raise it again.
				___widget.alpha = 0;

				___iconBuilder.Length = 0;

				if (MilkNetworkManager.singleton != null)
				{
					Type type = AccessTools.TypeByName("LobbyPlayerTag");
					var updateOnline = type.GetMethod("updateOnline", BindingFlags.NonPublic | BindingFlags.Instance);

					updateOnline.Invoke(__instance, new object[0]);
				}

				___lastAlpha = ___widget.alpha;

				return false;
			}

			/// <summary>
			/// Ranked lobby label showing rank progress and the rank for the selected team. Stored
			/// ranks are offset by 1000 before Rank.Calculate.
			/// </summary>
			public static void updateOnline
			(
				UILabel ___PingLabel,
				UILabel ___IconLabel,
				UILabel ___Gamertag,
				StringBuilder ___iconBuilder,
				bool ___InStage,
				UILabel ___Level,
				MilkNetworkPlayerBehaviour ___pb
			)
			{
				if (!Localizer.Ranked) { return; }

				if (___InStage) { return; }

				if (MilkNetworkManager.singleton == null) { return; }

				if (MilkNetworkManager.singleton.ServerBehaviour == null) return;

				var serverBehaviour = MilkNetworkManager.singleton.ServerBehaviour.GetComponent(AccessTools.TypeByName("WhiteNoiseNetworkServerBehaviour"));

				Refractor serverBehaviourRefractor = new Refractor(serverBehaviour, "WhiteNoiseNetworkServerBehaviour");

				if (___pb == null) { return; }

				var slot = ___pb.GetComponent(AccessTools.TypeByName("WhiteNoiseNetworkPlayerBehaviour"));
				Refractor slotRefractor = new Refractor(slot, "WhiteNoiseNetworkPlayerBehaviour");

				if (slotRefractor.Instance == null) return;

				var level = (int)slotRefractor.Property["Level"];
				var monsterR = (int)slotRefractor["GetRank"].Invoke(new object[] { Teams.Creature });
				var survivorR = (int)slotRefractor["GetRank"].Invoke(new object[] { Teams.Survivors });
				var t2 = (Teams?)slotRefractor.Property["SelectedTeam"];
				var character = (CharacterDefinition)slotRefractor.Property["SelectedCharacter"];

				string labelText = "";

				// Calculate(...)[1] is shown as progress and [0] indexes Thresholds, so the label
				// reads "[progress / threshold] rank".
				labelText += t2.GetValueOrDefault() == Teams.Survivors
					? "[" + Rank.Calculate(survivorR - 1000)[1].ToString() + " / " + Rank.Thresholds[Rank.Calculate(survivorR - 1000)[0]].ToString() + "] " + Rank.Display(survivorR)
					: "[" + Rank.Calculate(monsterR - 1000)[1].ToString() + " / " + Rank.Thresholds[Rank.Calculate(monsterR - 1000)[0]].ToString() + "] " + Rank.Display(monsterR);

				___Level.text = labelText;
				___iconBuilder.Length = 0;

				if ((int)___pb.Muted != 0)
				{
					___iconBuilder.Append("{Mute}");
				}
				else if (___pb.IsTalking)
				{
					___iconBuilder.Append("{Talk}");
				}

				SurvivorDefinition survivorDefinition = null;

				if (slotRefractor.Instance != null && t2 != null)
				{
					if (character == null) ___iconBuilder.Append(" {Random}");

					if (t2 == Teams.Survivors)
					{
						if (character != null && (survivorDefinition = (character as SurvivorDefinition)) != null)
						{
							___iconBuilder.Append(survivorDefinition.IsWoman ? " {SurvivorWoman}" : " {Survivor}");
						}
						else
						{
							___iconBuilder.Append(" {Survivor}");
						}
					}
					else
					{
						___iconBuilder.Append(" {Monster}");
					}
				}
				else
				{
					___iconBuilder.Append(" {Random} {Random}");
				}

				// Only the host's tag gets a ping icon, colour and value. Other players' icons are
				// built but not applied.
				if (___pb.IsHost)
				{
					___iconBuilder.Append(" {PingGood}");

					___PingLabel.color = Color.green;

					if (___IconLabel != null) ___IconLabel.text = ___iconBuilder.ToString();

					if (___PingLabel != null)
					{
						// Half the round-trip time in milliseconds. For example, an RTT of 0.08 s
						// gives 40.
						int pingMs = Mathf.RoundToInt(___pb.ServerRTT * 1000f) / 2;
						___PingLabel.width = 16;
						___PingLabel.text = Milkstone.Utils.GameMath.IntToString(pingMs);
					}
				}
			}
		}

		public static class PlayerTagPatch
		{
			public static void updateLocalLevel(PlayerTag __instance)
			{
				if (__instance == null) return;
				if (__instance.LevelProgress == null) return;
				if (__instance.LevelProgress.gameObject == null) return;
				if (PlayerProgressManager.Instance == null) return;

				// The level progress bar is hidden at exactly level 1000.
				__instance.LevelProgress.gameObject.SetActive(PlayerProgressManager.Instance.PlayerLevel != 1000);
			}
		}
	}
}
