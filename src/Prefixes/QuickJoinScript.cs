/*
 * Reroutes ranked quick join so that a survivor request runs a custom matchmaking coroutine, while
 * every other request uses the game's own. QuickJoin is the prefix: it leaves non-ranked modes
 * alone, turns a missing team into Monster, and for Survivor swaps the returned IEnumerator for
 * CustomQuickJoin. That coroutine searches for sessions, sorts them with the game's comparer and
 * tries to claim and join each in turn until one connects. It then starts voice, shows the
 * countdown and asks the server for the wanted side. Private members of the script and of the
 * party and network behaviours are reached through the Reflections helpers.
 */
using HarmonyLib;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Competitive.Prefixes
{
    public static class QuickJoinScript
    {
        public static void Harmonize(Harmony harmony)
        {
            harmony.Patch(
                typeof(global::QuickJoinScript).GetMethod("QuickJoin", BindingFlags.Instance | BindingFlags.NonPublic),
                prefix: new HarmonyMethod(typeof(QuickJoinScript).GetMethod(nameof(QuickJoin))),
                finalizer: new HarmonyMethod(typeof(Plugin).GetMethod(nameof(Plugin.Finalizer)))
            );
        }
        /// <summary>
        /// __0 is the requested team and __1 the game mode. Because __0 is passed by ref, setting
        /// it to Monster changes what the original receives. Only Survivor reaches the custom path,
        /// so a ranked request with no team runs the original as Monster.
        /// </summary>
        public static bool QuickJoin(ref Teams? __0, GameModes __1, global::QuickJoinScript __instance, ref IEnumerator __result)
        {
            if (__1 != GameModes.Ranked)
            {
                return true;
            }

            if (__0 == null)
            {
                __0 = Teams.Monster;
            }

            if (__0 == Teams.Survivor)
            {
                __result = CustomQuickJoin(__0, __1, __instance);
                return false;
            }

            return true;
        }
        public static IEnumerator CustomQuickJoin(Teams? desiredTeam, GameModes gameMode, global::QuickJoinScript __instance)
        {
            // futureResult stays empty until JoinServer fills it, and its Value is the success
            // test at every later step.
            var futureResult = new Milkstone.Utils.Future<global::MilkNetworkManager, ConnectionError>();

            Reflections.QuickJoinScript.label.Invoke(__instance).text = Localization.Get("FindGames");

            bool isParty = (bool)Reflections.MilkParty.HasParty.Invoke(null, new object[0]);
            List<Milkstone.Game.ISignedInGamer> gamers = new List<Milkstone.Game.ISignedInGamer>();
            Milkstone.Game.ISignedInGamer gamer = Milkstone.Game.PlatformInterface.Instance.GetGamer(Milkstone.GameUtils.Mode.GameManager.MainPlayerIndex.Value);
            // The panel is popped and the search ends when online sessions are not allowed.
            if (!gamer.AllowOnlineSessions)
            {
                PanelManager.Instance.Pop(true);
                yield break;
            }
            gamers.Add(gamer);
            Milkstone.Game.Network.SessionFindProperties findProperties = new Milkstone.Game.Network.SessionFindProperties();

            // Keys 0, 3, 4 and 6 are equality filters on the search. Key 6 carries the numeric
            // game mode, so only sessions of the same mode are returned.
            findProperties[0] = new Milkstone.Game.Network.FindCondition(90, Milkstone.Game.Network.FindCondition.Conditions.EqualTo);
            findProperties[3] = new Milkstone.Game.Network.FindCondition(0, Milkstone.Game.Network.FindCondition.Conditions.EqualTo);
            findProperties[4] = new Milkstone.Game.Network.FindCondition(0, Milkstone.Game.Network.FindCondition.Conditions.EqualTo);
            findProperties[6] = new Milkstone.Game.Network.FindCondition((int)gameMode, Milkstone.Game.Network.FindCondition.Conditions.EqualTo); // game mode

            var availability = new List<Milkstone.Game.Network.IAvailableSession>();

            // When search ranges are supported, the loop below runs each range value from Query up
            // to LanOnly; otherwise range is Query and a single pass runs.
            Milkstone.Game.Network.SearchRange range = !Milkstone.Game.Network.NetworkInterface.Instance.SupportsSearchRanges ? Milkstone.Game.Network.SearchRange.Query : Milkstone.Game.Network.SearchRange.LanOnly;

            // UniqueIds tried in an earlier pass are remembered here, so a session that appears in
            // more than one range is attempted only once.
            var joinedSessions = new Dictionary<string, bool>();

            for (Milkstone.Game.Network.SearchRange searchRange = Milkstone.Game.Network.SearchRange.Query; searchRange <= range; ++searchRange)
            {
                // First finds games
                Milkstone.Utils.Future<Milkstone.Game.Network.IAvailableSessionCollection> foundSessions;

                if (!isParty)
                {
                    // The coroutine pauses on the search. foundSessions is created inline, so each
                    // pass gets a fresh future.
                    yield return Milkstone.Game.Network.NetworkInterface.Instance.Find(Milkstone.Game.Network.SessionType.Casual, searchRange, gamers, findProperties, foundSessions = new Milkstone.Utils.Future<Milkstone.Game.Network.IAvailableSessionCollection>(), true);
                }
                else
                {
                    // Inside a party, the search goes through the party object taken from the
                    // party singleton, so the whole party is matched together.
                    yield return Milkstone.Game.Network.NetworkInterface.Instance.FindAsParty(Milkstone.Game.Network.SessionType.Casual, searchRange, (Milkstone.Game.Network.IParty)Reflections.MilkParty.Party.Invoke(Reflections.MilkParty.Instance.Invoke(null, new object[0]), new object[0]), findProperties, foundSessions = new Milkstone.Utils.Future<Milkstone.Game.Network.IAvailableSessionCollection>(), true);
                }

                // A null Value means this range produced no collection, and the loop moves on to
                // the next range.
                if (foundSessions.Value != null)
                {
                    // count is used only for the progress label.
                    int count = foundSessions.Value.Count;

                    availability.Clear();
                    availability.AddRange(foundSessions.Value.Sessions);

                    // Sorting uses the script's private CompareSessions, so candidates are tried
                    // in the order the game itself would use.
                    availability.Sort(new System.Comparison<Milkstone.Game.Network.IAvailableSession>((a, b) =>
                    {
                        return (int)Reflections.QuickJoinScript.CompareSessions.Invoke(__instance, new object[] { a, b });
                    }));

                    // A single claim future is reused for every candidate in this pass.
                    Milkstone.Utils.Future<Milkstone.Game.Network.ISession, Milkstone.Game.Network.SessionJoinError, long> claimedSession = new Milkstone.Utils.Future<Milkstone.Game.Network.ISession, Milkstone.Game.Network.SessionJoinError, long>();

                    for (int i = 0; i < availability.Count; ++i)
                    {
                        // Cancellation is checked before each candidate. A cancel pops the panel
                        // and ends the coroutine without the no-match message.
                        if (((Milkstone.Utils.Future<bool>)Reflections.QuickJoinScript.cancel.Invoke(__instance)).Value)
                        {
                            PanelManager.Instance.Pop(true);
                            yield break;
                        }

                        Reflections.QuickJoinScript.label.Invoke(__instance).text = Localization.Get("JoiningLobby") + " " + (i + 1) + "/" + count;

                        // A repeated session is skipped before it is marked again, but the label
                        // above still counts its position.
                        if (joinedSessions.ContainsKey(availability[i].UniqueId))
                        {
                            continue;
                        }

                        joinedSessions[availability[i].UniqueId] = true;

                        // Sessions in the Hosting state are skipped without a join attempt.
                        if (availability[i].SessionState != Milkstone.Game.Network.SessionState.Hosting)
                        {
                            if (desiredTeam != null)
                            {
                                switch (desiredTeam.Value)
                                {
                                    case Teams.Survivor:
                                        // A survivor request needs session property 1 to be
                                        // non-zero, and a monster request needs property 2; a
                                        // missing value reads as 0 and the session is skipped.
                                        if (availability[i].SessionProperties[1].GetValueOrDefault() == 0)
                                        {
                                            continue;
                                        }
                                        break;

                                    case Teams.Monster:
                                        if (availability[i].SessionProperties[2].GetValueOrDefault() == 0)
                                        {
                                            continue;
                                        }
                                        break;
                                }
                            }

                            if (!isParty)
                            {
                                yield return Milkstone.Game.Network.NetworkInterface.Instance.Join(gamers, availability[i], claimedSession);
                            }
                            else
                            {
                                yield return Milkstone.Game.Network.NetworkInterface.Instance.JoinAsParty((Milkstone.Game.Network.IParty)Reflections.MilkParty.Party.Invoke(Reflections.MilkParty.Instance.Invoke(null, new object[0]), new object[0]), availability[i], claimedSession);
                            }

                            // A null claim means the join failed, and the next candidate is tried.
                            if (claimedSession.Value != null)
                            {
                                Reflections.QuickJoinScript.label.Invoke(__instance).text = Localization.Get("JoiningGame") + " " + (i + 1) + "/" + count;

                                // JoinServer is a private coroutine of the script run inline; on
                                // success it fills futureResult.
                                yield return Reflections.QuickJoinScript.JoinServer.Invoke(__instance, new object[] { claimedSession.Value, futureResult });

                                // This break leaves only the candidate loop, and the same check
                                // after that loop then leaves the range loop.
                                if (futureResult.Value != null)
                                {
                                    break;
                                }

                                // When the server join does not connect, the claimed session is
                                // left before the next candidate is tried.
                                claimedSession.Value.Leave();
                            }

                            // One frame passes after each attempt on a non-hosting session.
                            yield return null;
                        }
                    }
                }

                if (futureResult.Value != null)
                {
                    break;
                }
            }

            // With no connection and no cancel, the player is sent to the main menu with a
            // message. A cancel with no connection instead falls through to the final else and
            // pops the panel.
            if (futureResult.Value == null && !((Milkstone.Utils.Future<bool>)Reflections.QuickJoinScript.cancel.Invoke(__instance)).Value)
            {
                PanelManager.Instance.Push("UI/Menu/MainMenu", true);
                PanelManager.Instance.ShowMessageBox("NO MATCHES FOUND", "Could not find an available match to join.", true);
                yield break;
            }

            // One frame passes before the connected manager is used.
            yield return null;

            if (futureResult.Value != null)
            {
                futureResult.Value.InitVoice();

                PanelManager.Instance.CreatePanel("UI/Menu/LobbyCountdown");

                // On the QuickJoin path gameMode is always Ranked, so the host always asks for a
                // random level.
                if (gameMode == GameModes.Ranked)
                {
                    if (futureResult.Value.IsHost)
                    {
                        // Only the host sets the level, through the server behaviour found by type
                        // name on the manager's ServerBehaviour object.
                        Reflections.WhiteNoiseNetworkServerBehaviour.SetLevel.Invoke(global::MilkNetworkManager.singleton.ServerBehaviour.GetComponent(HarmonyLib.AccessTools.TypeByName("WhiteNoiseNetworkServerBehaviour")), new object[] { global::LevelDefinitionManager.RandomLevel });
                    }
                }

                // On the QuickJoin path desiredTeam is Survivor, so the server is asked for that
                // side and the outcome is forwarded to the script's private OnTeamSelected.
                if (desiredTeam != null)
                {
                    MilkNetworkPlayerBehaviour localPlayer = global::MilkNetworkManager.singleton.LocalPlayer;

                    if (localPlayer != null)
                    {
                        object behaviour = localPlayer.GetComponent(HarmonyLib.AccessTools.TypeByName("WhiteNoiseNetworkPlayerBehaviour"));
                        Reflections.WhiteNoiseNetworkPlayerBehaviour.SelectTeam.Invoke(behaviour, new object[] { desiredTeam.Value, new System.Action<Teams, bool>((team, success) => { Reflections.QuickJoinScript.OnTeamSelected.Invoke(__instance, new object[] { team, success }); }) });
                    }
                    else
                    {
                        // Without a local player, no team is requested and the lobby panel is
                        // shown instead.
                        PanelManager.Instance.Push("UI/Menu/MatchLobby", true);
                    }
                }
                else
                {
                    // This branch runs only when CustomQuickJoin is called with a null team. In
                    // ranked mode the server then picks the side.
                    MilkNetworkPlayerBehaviour localPlayer = global::MilkNetworkManager.singleton.LocalPlayer;

                    if (gameMode == GameModes.Ranked && localPlayer != null)
                    {
                        object behaviour = localPlayer.GetComponent(HarmonyLib.AccessTools.TypeByName("WhiteNoiseNetworkPlayerBehaviour"));
                        Reflections.WhiteNoiseNetworkPlayerBehaviour.AutoSelectTeam.Invoke(behaviour, new object[] { new System.Action<Teams, bool>((team, success) => { Reflections.QuickJoinScript.OnTeamSelected.Invoke(__instance, new object[] { team, success }); }) });
                    }
                    else
                    {
                        PanelManager.Instance.Push("UI/Menu/MatchLobby", true);
                    }
                }
            }
            else
            {
                PanelManager.Instance.Pop(true);
            }
        }
    }
}
