/*
 * Ranked patches for match start. StartGame resets Splits and, for a StartGameMessage, gives each
 * non-monster entry in its spawn list the next spawn point in a cycle of four; the original then
 * runs. CheckReadyToBegin replaces the ready test. It finds the running LobbyCountdown and its
 * match lobby, and requires every filled slot to be ready. On a server, the count of filled slots
 * must also equal the count of non-null connections. At least one monster and one survivor are
 * needed unless the user is a developer. When the check passes it sets the private readyToBegin
 * flag and starts the countdown.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using UnityEngine;
using UnityEngine.Networking;

namespace Competitive.Patches
{
    public static class MilkNetworkManager
    {
        public static bool StartGame(object[] __args)
        {
            if (!Localizer.Competitive) return true;
            Splits.Reset();

            try
            {
                object message = __args[0];

                Type startGameMessageType = HarmonyLib.AccessTools.TypeByName("StartGameMessage");

                if (message.GetType() == startGameMessageType)
                {
                    // The message's members are private and their types are found by name, so the
                    // spawn list is driven by reflection through its Count property and indexer.
                    object spawnList = startGameMessageType.GetField("spawnList", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(__args[0]);
                    Type listType = spawnList.GetType();
                    MethodInfo addMethod = listType.GetMethod("Add");
                    MethodInfo countMethod = listType.GetProperty("Count").GetGetMethod();
                    PropertyInfo itemInfo = listType.GetProperty("Item");
                    int listCount = (int)countMethod.Invoke(spawnList, null);

                    Type playerSpawnDataType = HarmonyLib.AccessTools.TypeByName("PlayerSpawnData");
                    FieldInfo clothingInfo = playerSpawnDataType.GetField("clothing", BindingFlags.NonPublic | BindingFlags.Instance);
                    FieldInfo teamInfo = playerSpawnDataType.GetField("team", BindingFlags.NonPublic | BindingFlags.Instance);
                    FieldInfo spawnPointInfo = playerSpawnDataType.GetField("spawnPoint", BindingFlags.NonPublic | BindingFlags.Instance);

                    List<CharacterDefinition> selectedSurvivors = new List<CharacterDefinition>();

                    byte spawn = 0;

                    for (int i = 0; i < listCount; ++i)
                    {
                        object item = itemInfo.GetValue(spawnList, new object[] {i});

                        Teams team = (Teams)teamInfo.GetValue(item);

                        if (team == Teams.MONSTER) continue;

                        global::SurvivorDefinition survivor = CharacterManager
                            .GetSurvivor(((ClothingDefinition)clothingInfo.GetValue(item)).CharacterId);

                        selectedSurvivors.Add(survivor);
                        // Survivors get spawn points 0, 1, 2, 3, 0 and so on in list order, with
                        // monsters skipped. For example, entries survivor, monster, survivor
                        // receive points 0 and 1.
                        spawnPointInfo.SetValue(item, spawn);
                        spawn = (byte)((spawn + 1) % 4);

                    }
                }
            }
            catch (System.Exception e)
            {
                // Failures are logged as a message, and the original StartGame still runs with
                // whatever changes were already made.
                Competitive.Instance.LoggerInstance.Msg(e);
            }

            return true;
        }

        public static bool CheckReadyToBegin(global::MilkNetworkManager __instance, ref bool __result)
        {
            if (!Localizer.Competitive) return true;

            try
            {
                Refractor countdown = new Refractor(null, "LobbyCountdown");
                // Each lookup step falls back to the original check when the countdown instance or
                // its matchLobby value is null.
                if (countdown.Field["instance"] == null) return true;

                countdown = new Refractor(countdown.Field["instance"],
                    "LobbyCountdown");
                if (countdown.Instance == null) return true;

                Refractor matchLobby = new Refractor(countdown.Field["matchLobby"],
                    typeof(global::MatchLobby));
                if (matchLobby.Instance == null) return true;

                bool ready = true;
                int count = 0;
                int monsterCount = 0;
                int survivorCount = 0;

                foreach (MilkNetworkPlayerBehaviour player in __instance.Slots)
                {
                    if (player == null) continue;
                    // One unready slot makes ready false, but the loop continues. Every filled
                    // slot adds to count, even one without the component or without a team.
                    if (!player.readyToBegin) ready = false;

                    ++count;

                    Type whiteNoiseNetworkPlayerBehaviourType = AccessTools.TypeByName("WhiteNoiseNetworkPlayerBehaviour");
                    object playerBehaviour = player.GetComponent(whiteNoiseNetworkPlayerBehaviourType);
                    
                    if (playerBehaviour == null) continue;

                    Teams? team = (Teams?)whiteNoiseNetworkPlayerBehaviourType.GetField("selectedTeam", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(playerBehaviour);
                    if (!team.HasValue) continue;

                    if (team.HasValue && team.Value == Teams.MONSTER)
                        ++monsterCount;

                    if (team.HasValue && team.Value == Teams.SURVIVOR)
                        ++survivorCount;
                }

                int connectionCount = 0;
                foreach (NetworkConnection connection in NetworkServer.connections)
                {
                    // Null entries in the server connection list are skipped, so only non-null
                    // connections are compared with filled slots.
                    if (connection != null) ++connectionCount;
                }

                // On a client NetworkServer.active is false and only readiness matters. On the
                // host, for example, 4 ready slots with 5 connections fail.
                bool readyCheck = ready && (!NetworkServer.active || count == connectionCount);

                // A match needs at least one monster and one survivor; developers bypass this
                // rule.
                if (survivorCount < 1 || monsterCount < 1)
                {
                    if (!Competitive.Instance.IsDeveloper)
                        readyCheck = false;
                }

                __result = readyCheck;

                if (readyCheck)
                {
                    FieldInfo readyField = typeof(global::MilkNetworkManager).GetField("readyToBegin",
                        BindingFlags.NonPublic | BindingFlags.Instance);

                    // The private readyToBegin flag is set only when the check passes; it is not
                    // cleared here on failure.
                    readyField.SetValue(__instance, readyCheck);
                    ((global::MatchLobby)matchLobby.Instance).StartCountdown();
                }

                return false;
            }
            catch (System.Exception e)
            {
                Competitive.Instance.LoggerInstance.Error(e);
            }

            // After an exception the error is logged and false is returned, skipping the original,
            // so __result keeps whatever value it had.
            return false;
        }
    }
}
