/*
 * Hooks match start and the lobby ready check for ranked mode. StartGame resets the survivor bot
 * groups and renumbers survivor spawn points in the private spawn list before the original runs.
 * CheckReadyToBegin replaces the ready test with one that also needs at least one player on each
 * team, and starts the lobby countdown itself.
 */
using HarmonyLib;
using MelonLoader;
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.Networking;

namespace Competitive
{
	public static partial class Patches
	{
		public static class MilkNetworkManagerPatch
		{
			public static bool StartGame(object[] __args)
			{
				if (!Localizer.Ranked) { return true; }

				// The groups are cleared before every ranked start, so StageScriptPatch.StartGame
				// can rebuild them for the new match.
				Splits.Reset();

				try
				{
					var startGameMessage = __args[0];

					var type = AccessTools.TypeByName("StartGameMessage");

					// Only an exact StartGameMessage is rewritten. Any other argument is left
					// untouched.
					if (startGameMessage.GetType() == type)
					{
						var list = type.GetField("spawnList", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(__args[0]);

						var listType = list.GetType();
						var add = listType.GetMethod("Add");
						var getcount = listType.GetProperty("Count").GetGetMethod();
						// The list is handled through its Add method, Count property and indexer
						// Item, so the code works without knowing the list's element type.
						var getItem = listType.GetProperty("Item");

						var spawnCount = (int)getcount.Invoke(list, null);

						var psdType = AccessTools.TypeByName("PlayerSpawnData");

						var psdClothing = psdType.GetField("clothing", BindingFlags.Instance | BindingFlags.NonPublic);
						var psdTeam = psdType.GetField("team", BindingFlags.Instance | BindingFlags.NonPublic);
						var psdSpawnPoint = psdType.GetField("spawnPoint", BindingFlags.Instance | BindingFlags.NonPublic);

						int spawnOffset = 0;
						var characters = new List<CharacterDefinition>();
						byte spawnPoint = 0;
						int humanCount = 0;

						for (int i = 0; i < spawnCount; i++)
						{
							var item = getItem.GetValue(list, new object[] { i });

							var team = (Teams)psdTeam.GetValue(item);

							if (team == Teams.Creature)
							{
								continue;
							}

							var character = CharacterManager.GetSurvivor(((ClothingDefinition)psdClothing.GetValue(item)).CharacterId);

							characters.Add(character);

							// Survivor spawn points are given in list order, skipping creatures.
							// For example, slots survivor, creature, survivor, survivor get points
							// 0, 1 and 2.
							psdSpawnPoint.SetValue(item, spawnPoint);
							spawnPoint += 1;
							// spawnPoint wraps modulo 4, so a fifth survivor shares spawn 0.
							spawnPoint = (byte)(spawnPoint % 4);
							humanCount++;
						}
					}
				}
				catch (Exception err)
				{
					// Errors are only logged, and the original StartGame runs in every case.
					Melon<Competitive>.Logger.Msg(err);
				}

				return true;
			}

			public static bool CheckReadyToBegin(MilkNetworkManager __instance, ref bool __result)
			{
				if (!Localizer.Ranked) { return true; }

				try
				{
					// Any missing link from the lobby countdown to its match lobby returns true,
					// so the original check runs instead.
					var lobbyCountdown = new Refractor(null, "LobbyCountdown");
					if (lobbyCountdown.Field["instance"] == null) return true;
					lobbyCountdown = new Refractor(lobbyCountdown.Field["instance"], "LobbyCountdown");
					if (lobbyCountdown.Instance == null) return true;
					var matchLobby = new Refractor(lobbyCountdown.Field["matchLobby"], typeof(MatchLobby));
					if (matchLobby.Instance == null) return true;
					bool ready = true;
					int count = 0;
					int monsterCount = 0;
					int survivorCount = 0;

					// Every occupied slot counts toward the total and must be ready. Slots without
					// a player behaviour component or a chosen team still count but add to neither
					// team tally.
					foreach (var networkPlayerBehaviour in __instance.Slots)
					{
						if (networkPlayerBehaviour != null)
						{
							if (!networkPlayerBehaviour.readyToBegin) ready = false;
							count++;

							var slot = networkPlayerBehaviour.GetComponent(AccessTools.TypeByName("WhiteNoiseNetworkPlayerBehaviour"));
							if (slot == null) continue;

							var selectedTeam = (Teams?)AccessTools.TypeByName("WhiteNoiseNetworkPlayerBehaviour").GetField("selectedTeam",
							BindingFlags.Instance | BindingFlags.NonPublic).GetValue(slot);

							if (selectedTeam == null) continue;

							if (selectedTeam != null)
							{
								if (selectedTeam == Teams.Creature) monsterCount++;
								if (selectedTeam == Teams.Survivors) survivorCount++;
							}
						}
					}

					int clients = 0;
					foreach (var networkConnection in NetworkServer.connections)
					{
						if (networkConnection != null) clients++;
					}

					// While the server is active, the number of occupied slots must equal the
					// number of non-null connections, so a player who connected but has no slot
					// yet blocks the start.
					bool readyCheck = ready && (!NetworkServer.active || count == clients);

					// A match with no creature or no survivor never starts unless the local user
					// is a developer.
					if (monsterCount < 1 || survivorCount < 1)
					{
						if (!Developer.IsDeveloper) readyCheck = false;
					}

					__result = readyCheck;

					if (readyCheck)
					{
						// When ready, the private readyToBegin flag is set and the countdown is
						// started here, because the original method is skipped.
						var readyToBegin = typeof(MilkNetworkManager).GetField("readyToBegin",
							BindingFlags.Instance | BindingFlags.NonPublic);
						readyToBegin.SetValue(__instance, readyCheck);
						((MatchLobby)matchLobby.Instance).StartCountdown();
					}

					return false;
				}
				catch (Exception err)
				{
					Melon<Competitive>.Logger.Error(err);
					// An exception logs and returns false, so the original is skipped and __result
					// keeps whatever value it had.
					return false;
				}
			}
		}
	}
}
