/*
 * In competitive mode, this replaces the lobby player tag's per-frame Update. It hides the tag,
 * clears its icon text and only refreshes the online state. The tag type is found by name, and its
 * updateOnline method is also patched with this class's method of the same name, which writes
 * the rank label and the voice, team and ping icons.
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
            if (!Localizer.Competitive) { return; }

            if (___InStage) { return; }

            if (global::MilkNetworkManager.singleton == null) { return; }

            if (global::MilkNetworkManager.singleton.ServerBehaviour == null) return;

            var serverBehaviour = global::MilkNetworkManager.singleton.ServerBehaviour.GetComponent(AccessTools.TypeByName("WhiteNoiseNetworkServerBehaviour"));

            Refractor serverBehaviourRefractor = new Refractor(serverBehaviour, "WhiteNoiseNetworkServerBehaviour");

            if (___pb == null) { return; }

            var slot = ___pb.GetComponent(AccessTools.TypeByName("WhiteNoiseNetworkPlayerBehaviour"));
            Refractor slotRefractor = new Refractor(slot, "WhiteNoiseNetworkPlayerBehaviour");

            if (slotRefractor.Instance == null) return;

            var level = (int)slotRefractor.Property["Level"];
            var monsterRank = (int)slotRefractor["GetRank"].Invoke(new object[] { Teams.Creature });
            var survivorRank = (int)slotRefractor["GetRank"].Invoke(new object[] { Teams.Survivors });
            var selectedTeam = (Teams?)slotRefractor.Property["SelectedTeam"];
            var character = (CharacterDefinition)slotRefractor.Property["SelectedCharacter"];

            string labelText = "";

            // Calculate(...)[1] is shown as progress and [0] indexes Thresholds, so the label
            // reads "[progress / threshold] rank".
            labelText += selectedTeam.GetValueOrDefault() == Teams.Survivors
                ? "[" + Rank.Calculate(survivorRank - 1000)[1].ToString() + " / " + Rank.Thresholds[Rank.Calculate(survivorRank - 1000)[0]].ToString() + "] " + Rank.Display(survivorRank)
                : "[" + Rank.Calculate(monsterRank - 1000)[1].ToString() + " / " + Rank.Thresholds[Rank.Calculate(monsterRank - 1000)[0]].ToString() + "] " + Rank.Display(monsterRank);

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

            if (slotRefractor.Instance != null && selectedTeam != null)
            {
                if (character == null) ___iconBuilder.Append(" {Random}");

                if (selectedTeam == Teams.Survivors)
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
}
