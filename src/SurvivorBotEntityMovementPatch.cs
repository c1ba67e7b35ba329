/*
 * Replaces survivor bot behaviour with a staged decision. The bot rescues a caught partner, flees
 * or challenges the creature, sends ghosts to free finale keys, and otherwise pursues goals shared
 * within the bot's group from StageScriptPatch.StartGame or follows a group mate. The static
 * CreatureSeen flag is shared by every bot, so one bot's sighting makes the others flee too.
 * Interact decides which objects a bot may use so that bots do not compete for the same key, goal
 * or consumable.
 */
using MelonLoader;
using HarmonyLib;
using Pathfinding;
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Competitive
{
	public static partial class Patches
	{
		#region Investigator AI

		public static class SurvivorBotEntityMovementPatch
		{
			/// <summary>
			/// Set when any bot detects the creature and cleared once no bot is within 20 units of
			/// it.
			/// </summary>
			public static bool CreatureSeen = false;

			public static bool SurvivorData_CurrentMonsterVisibility(SurvivorData __instance, ref float __result)
			{
				if (!__instance.Controller.IsBot) { return true; }
				// The tracker bot reports zero visibility when within 16 units of a creature that
				// is neither losing endurance nor flashed, so the detection check in
				// GetNextBotPath does not make it flee.
				if (__instance.Controller == AI.Tracker
					&& !StageScript.Instance.Monster.Data.IsLosingEndurance
					&& !StageScript.Instance.Monster.Data.IsFlashed
					&& Vector3.Distance(__instance.Controller.transform.position, StageScript.Instance.Monster.transform.position) < 16.0f)
				{
					__result = 0f;
					return false;
				}

				return true;
			}

			public static bool Interact(SurvivorBotEntityMovement __instance, ref bool __result)
			{
				// With nothing in front of it, the bot has nothing to use.
				if (__instance.Controller.Body.InteractableObject == null)
				{
					__result = false;
					return false;
				}
				if (__instance.Controller.Body.InteractableObject != null)
				{
					// In the finale, the bot may use any object except a goal another bot is
					// heading to or a finale key another bot is opening.
					if (StageScript.Instance.IsFinale)
					{
						List<GameObject> NPGoals = new List<GameObject>();
						FieldInfo field = typeof(SurvivorBotEntityMovement).GetField("targetGoal", BindingFlags.Instance | BindingFlags.NonPublic);
						foreach (SurvivorController survivor in StageScript.Instance.Survivors)
						{
							if (!survivor.IsBot) continue;
							if (survivor == __instance.Controller)
							{
								continue;
							}

							// The private targetGoal field is read from each other bot's movement
							// component by reflection.
							GameObject goal = (GameObject)field.GetValue(survivor.Movement);
							if (goal == null)
							{
								continue;
							}

							if (__instance.Controller.Body.InteractableObject == goal) NPGoals.Add(goal);
							if (survivor.Data.FinaleKeyBeingOpened == null)
							{
								continue;
							}

							if (__instance.Controller.Body.InteractableObject == survivor.Data.FinaleKeyBeingOpened.gameObject) NPGoals.Add(survivor.Data.FinaleKeyBeingOpened.gameObject);
						}
						if (NPGoals.Contains(__instance.Controller.Body.InteractableObject))
						{
							__result = false;
							return false;
						}
						__result = true;
						return false;
					}
					// Outside the finale, any object but a consumable is allowed; consumables go
					// through the rules below.
					if (__instance.Controller.Body.InteractableObject.GetComponent<PickableConsumible>() == null)
					{
						__result = true;
						return false;
					}
				}
				// A bot may only pick up a consumable when it holds none, no other survivor is
				// picking that item, and the creature cannot see it.
				if (__instance.Controller.Body.InteractableObject.GetComponent<PickableConsumible>() != null)
				{
					if (__instance.Controller.Data.CurrentConsumibleItem != null)
					{
						__result = false;
						return false;
					}
					bool canPick = true;
					foreach (SurvivorController survivor in StageScript.Instance.Survivors)
					{
						if (survivor.Data.ConsumibleBeingPicked != null && survivor.Data.ConsumibleBeingPicked.gameObject == __instance.Controller.Body.InteractableObject && survivor != __instance.Controller)
						{
							canPick = false;
						}
					}
					if (!canPick)
					{
						__result = false;
						return false;
					}
					if (__instance.Controller.Data.CurrentMonsterVisibility > 0f)
					{
						__result = false;
						return false;
					}
					__result = true;
					return false;
				}
				__result = false;
				return false;
			}

			/// <summary>
			/// Chooses the bot's next path in priority order: rescue, flee or challenge, finale
			/// keys for ghosts, then group goals or following. The first argument slot is given a
			/// number and the second a target position or null, and the chosen state is set. The
			/// numbered log lines mark how far the decision got.
			/// </summary>
			public static bool GetNextBotPath
			(
				object[] __args,
				SurvivorBotEntityMovement __instance,
				ref Path __result,
				ref bool ___sprint,
				ref SurvivorBotEntityMovement.SurvivorStates ___state,
				ref GameObject ___targetGoal
			)
			{
				// Before the stage starts, the original path logic runs.
				if (StageScript.Instance.State != StageScript.StageState.Started) { return true; }

				int count = 0;

				Melon<Competitive>.Logger.Msg(__instance.Controller.Data.Definition.Id + " A");

				try
				{
					var type = AccessTools.TypeByName("Logic.Mode.WhiteNoisePersistentGameData");
					var networkLogicField = type.GetField("networkLogic", BindingFlags.Instance | BindingFlags.NonPublic);
					var tryGetPersistentData = typeof(Milkstone.GameUtils.Mode.GameManager).GetMethod("TryGetPersistentData").MakeGenericMethod(type);
					var parameters = new object[] { null };
					bool found = (bool)tryGetPersistentData.Invoke(null, parameters);

					var persistent = parameters[0];
					var networkLogic = (WhiteNoiseNetworkLogic)networkLogicField.GetValue(persistent);

					// The shared bot state is rebuilt if it has not been made yet.
					if (AI.Investigators == null) { AI.Reset(); }
					// Defaults: no sprint and no target position, unless a branch below sets them.
					___sprint = false;
					__args[1] = null;
					Melon<Competitive>.Logger.Msg(__instance.Controller.Data.Definition.Id + " B");

					// A living bot rushes the creature when it is catching another survivor who
					// still has lives, if the bot is within 32 units.
					if (
						StageScript.Instance.Monster.Data.State == MonsterData.MonsterStates.Catching
						&& StageScript.Instance.Monster.Data.CaughtSurvivor != __instance.Controller.Data
						&& StageScript.Instance.Monster.Data.CaughtSurvivor.LivesLeft > 0
						&& !__instance.Controller.Data.IsGhost
						)
					{
						float distance = Vector3.Distance(__instance.Controller.transform.position, StageScript.Instance.Monster.transform.position);

						if (distance <= 32f)
						{
							___sprint = true;
							__args[0] = 1f;
							__args[1] = StageScript.Instance.Monster.transform.position;
							___state = SurvivorBotEntityMovement.SurvivorStates.MovingToPosition;
							__result = ABPath.Construct(__instance.Controller.transform.position, StageScript.Instance.Monster.transform.position);
							return false;
						}
					}

					Melon<Competitive>.Logger.Msg(__instance.Controller.Data.Definition.Id + " C");

					// The shared sighting is dropped once no bot is within 20 units of the
					// creature. The check is skipped when this bot is a ghost.
					if (CreatureSeen && !__instance.Controller.Data.IsGhost)
					{
						List<SurvivorController> survivors = new List<SurvivorController>();
						foreach (SurvivorController survivor in StageScript.Instance.Survivors)
						{
							if (!survivor.IsBot) continue;
							if (Vector3.Distance(survivor.transform.position, StageScript.Instance.Monster.transform.position) < 20f)
							{
								survivors.Add(survivor);
							}
						}
						if (survivors.Count == 0)
						{
							CreatureSeen = false;
						}
					}
					Melon<Competitive>.Logger.Msg(__instance.Controller.Data.Definition.Id + " D");

					if (CreatureSeen && !StageScript.Instance.Monster.Data.IsCatchingOrTeleporting && !__instance.Controller.Data.IsGhost)
					{
						___sprint = true;
						// Within 20 units, the tracker walks straight at a creature that is not
						// stunned, flashed or dizzy-immune and hides itself by zeroing its
						// visibility. Otherwise it flees.
						if (__instance.Controller == AI.Tracker && Vector3.Distance(__instance.Controller.transform.position, StageScript.Instance.Monster.transform.position) < 20f)
						{
							if (!StageScript.Instance.Monster.Data.IsLosingEndurance && !StageScript.Instance.Monster.Data.IsFlashed && !StageScript.Instance.Monster.Data.HasDizzyImmunity)
							{
								__instance.Controller.Data.CurrentMonsterVisibility = 0f;
								__args[0] = 0.25f;
								__args[1] = StageScript.Instance.Monster.transform.position;
								___state = SurvivorBotEntityMovement.SurvivorStates.MovingToPosition;
								__result = ABPath.Construct(__instance.Controller.transform.position, StageScript.Instance.Monster.transform.position);
								return false;
							}
							// Builds 100 random flee paths and keeps the one whose end is farthest
							// from the creature. For example, ends 30 and 45 units away keep the
							// 45 one.
							FleePath mostSafe = null;
							for (int i = 0; i < 100; i++)
							{
								FleePath fleePath = null;
								fleePath = FleePath.Construct(__instance.Controller.transform.position, StageScript.Instance.Monster.transform.position, 500000);
								if (mostSafe == null) mostSafe = fleePath;
								if (Vector3.Distance(StageScript.Instance.Monster.transform.position, fleePath.endPoint) > Vector3.Distance(StageScript.Instance.Monster.transform.position, mostSafe.endPoint)) mostSafe = fleePath;
							}
							__args[0] = 10f;
							__args[1] = null;
							___state = SurvivorBotEntityMovement.SurvivorStates.FleeingFromMonster;
							__result = mostSafe;
							return false;
						}
						else if (Vector3.Distance(__instance.Controller.transform.position, StageScript.Instance.Monster.transform.position) < 20f)
						{
							FleePath mostSafe = null;
							for (int i = 0; i < 100; i++)
							{
								FleePath fleePath = null;
								fleePath = FleePath.Construct(__instance.Controller.transform.position, StageScript.Instance.Monster.transform.position, 500000);
								if (mostSafe == null) mostSafe = fleePath;
								if (Vector3.Distance(StageScript.Instance.Monster.transform.position, fleePath.endPoint) > Vector3.Distance(StageScript.Instance.Monster.transform.position, mostSafe.endPoint)) mostSafe = fleePath;
							}
							__args[0] = 10f;
							__args[1] = null;
							___state = SurvivorBotEntityMovement.SurvivorStates.FleeingFromMonster;
							__result = mostSafe;
							return false;
						}
					}
					Melon<Competitive>.Logger.Msg(__instance.Controller.Data.Definition.Id + " E");

					// The bot counts as having spotted the creature if it is seen, or if the
					// creature is within 20 units and stunned, flashed, lit, dizzy, under direct
					// light or placing a totem.
					if ((__instance.Controller.Data.CurrentMonsterVisibility > 0f
					|| (StageScript.Instance.Monster.Data.IsLosingEndurance && Vector3.Distance(__instance.Controller.transform.position, StageScript.Instance.Monster.transform.position) < 20f)
					|| (StageScript.Instance.Monster.Data.IsFlashed && Vector3.Distance(__instance.Controller.transform.position, StageScript.Instance.Monster.transform.position) < 20f)
					|| StageScript.Instance.Monster.Data.FlashlightVisibility > 0f && Vector3.Distance(__instance.Controller.transform.position, StageScript.Instance.Monster.transform.position) < 20f)
					|| (StageScript.Instance.Monster.Data.IsDizzy && Vector3.Distance(__instance.Controller.transform.position, StageScript.Instance.Monster.transform.position) < 20f)
					|| (StageScript.Instance.Monster.Data.UnderDirectLight && Vector3.Distance(__instance.Controller.transform.position, StageScript.Instance.Monster.transform.position) < 20f)
					|| (StageScript.Instance.Monster.Data.TotemBeingPlaced && Vector3.Distance(__instance.Controller.transform.position, StageScript.Instance.Monster.transform.position) < 20f))
					{
						// The quick chat alert is sent only on the first sighting, while the
						// shared flag is still false and the bot is alive.
						if (!CreatureSeen && __instance.Controller.Data.IsAlive)
						{
							StageScript.Instance.QuickChatReceived(__instance.Controller.PlayerSlot, 1, 0);
						}
						// Ghost bots do not flee or set the flag and go on to the goal logic.
						if (!__instance.Controller.Data.IsGhost)
						{
							CreatureSeen = true;
							FleePath mostSafe = null;
							for (int i = 0; i < 100; i++)
							{
								FleePath fleePath = null;
								fleePath = FleePath.Construct(__instance.Controller.transform.position, StageScript.Instance.Monster.transform.position, 500000);
								if (mostSafe == null) mostSafe = fleePath;
								if (Vector3.Distance(StageScript.Instance.Monster.transform.position, fleePath.endPoint) > Vector3.Distance(StageScript.Instance.Monster.transform.position, mostSafe.endPoint)) mostSafe = fleePath;
							}
							___sprint = true;
							__args[0] = 10f;
							__args[1] = null;
							___state = SurvivorBotEntityMovement.SurvivorStates.FleeingFromMonster;
							__result = mostSafe;
							return false;
						}
					}
					Melon<Competitive>.Logger.Msg(__instance.Controller.Data.Definition.Id + " F");

					var goalField = typeof(SurvivorBotEntityMovement).GetField("targetGoal", BindingFlags.Instance | BindingFlags.NonPublic);

					if (StageScript.Instance.IsFinale)
					{
						// In the finale, living bots use the original path logic. Ghosts go to the
						// first unpicked key that no other bot is heading to, in FinaleKeys order.
						if (!__instance.Controller.Data.IsGhost) return true;
						List<GameObject> NPGoals = new List<GameObject>();

						foreach (SurvivorController survivor in StageScript.Instance.Survivors)
						{
							if (!survivor.IsBot) continue;
							if (survivor == __instance.Controller)
							{
								continue;
							}

							GameObject goal = (GameObject)goalField.GetValue(survivor.Movement);
							if (goal == null)
							{
								continue;
							}

							NPGoals.Add(goal);
						}
						foreach (FinaleKeyInstance key in StageScript.Instance.FinaleKeys)
						{
							if (key == null) continue;

							if (key.IsPicked)
							{
								continue;
							}

							if (NPGoals.Contains(key.gameObject))
							{
								continue;
							}
							GameObject finaleKey = key.gameObject;

							__args[0] = 1f;
							__args[1] = finaleKey.transform.position;
							___state = SurvivorBotEntityMovement.SurvivorStates.MovingToGoal;
							___targetGoal = finaleKey;
							__result = ABPath.Construct(__instance.Controller.transform.position, finaleKey.transform.position);
							return false;
						}
					}
					Melon<Competitive>.Logger.Msg(__instance.Controller.Data.Definition.Id + " G");

					// Finds the group containing this bot. If none contains it, currentSplit stays
					// null, and the exception raised where it is used is caught below and runs the
					// original.
					Splits.Split currentSplit = null;
					foreach (Splits.Split split in Splits.Groups)
					{
						Melon<Competitive>.Logger.Msg(split.Investigators.Count);
						if (split.Investigators.Contains(__instance.Controller))
						{
							Melon<Competitive>.Logger.Msg("Found our split!");
							currentSplit = split;
						}
						if (currentSplit != null)
						{
							break;
						}
					}
					Melon<Competitive>.Logger.Msg($"current split == null ? {currentSplit == null}");
					GameObject currentGoal = null;
					float closest = float.MaxValue;
					bool seen = false;
					bool remembered = false;
					bool usingGenericCompass = false;
					Melon<Competitive>.Logger.Msg(__instance.Controller.Data.Definition.Id + " H");

					// Picks the nearest goal not yet cleared. Closed combination locks, buttons
					// not yet cleared and pentagrams that can still be interacted with are
					// skipped.
					foreach (GoalInstance goal in StageScript.Instance.Goals)
					{
						if (goal == null) continue;

						if (goal.IsCleared)
						{
							continue;
						}

						CombinationLockInstance lock1 = goal as CombinationLockInstance;
						CombinationLockButtonInstance lock2 = goal as CombinationLockButtonInstance;
						RitualPentagramInstance ritual1 = goal as RitualPentagramInstance;
						if (lock1 != null && !lock1.Unlocked)
						{
							continue;
						}

						if (lock2 != null && !lock2.IsCleared)
						{
							continue;
						}

						if (ritual1 != null && ritual1.IsInteractable)
						{
							continue;
						}

						bool goIt = false;
						foreach (Splits.Split split in Splits.Groups)
						{
							if (split == currentSplit)
							{
								continue;
							}

							// A goal another group remembers is left to that group unless this bot
							// is within 20 units of it.
							if (split.IsRemembered(goal.gameObject) && Vector3.Distance(__instance.Controller.transform.position, goal.gameObject.transform.position) > 20f) goIt = true;
						}
						if (goIt)
						{
							continue;
						}

						if (Vector3.Distance(__instance.Controller.transform.position, goal.gameObject.transform.position) < closest)
						{
							currentGoal = goal.gameObject;
							closest = Vector3.Distance(__instance.Controller.transform.position, goal.gameObject.transform.position);
						}
					}
					Melon<Competitive>.Logger.Msg(__instance.Controller.Data.Definition.Id + " I");

					// A decoy closer than the best goal replaces it as the candidate.
					foreach (Special special in StageScript.Instance.Specials)
					{
						if (special == null) continue;

						Decoy decoy = special as Decoy;

						if (decoy == null)
						{
							continue;
						}

						if (Vector3.Distance(__instance.Controller.transform.position, decoy.gameObject.transform.position) < closest)
						{
							currentGoal = decoy.gameObject;
							closest = Vector3.Distance(__instance.Controller.transform.position, decoy.gameObject.transform.position);
						}
					}
					Melon<Competitive>.Logger.Msg(__instance.Controller.Data.Definition.Id + " J");

					if (currentGoal != null)
					{
						Melon<Competitive>.Logger.Msg("Checking splits?");
						if (Splits.Groups != null)
						{
							foreach (Splits.Split split in Splits.Groups)
							{
								if (split == null) continue;

								// seen and remembered are true if any group, this one included,
								// has contextualised or remembered the candidate.
								if (split.IsContextualized(currentGoal)) seen = true;
								if (split.IsRemembered(currentGoal)) remembered = true;
							}
						}
						// Within 20 units, the whole family of the candidate is marked. That means
						// every book, every lock and button, or every ritual item and pentagram,
						// and a contextual chat line is sent if no group had seen it yet.
						if (Vector3.Distance(__instance.Controller.transform.position, currentGoal.transform.position) < 20f)
						{
							Melon<Competitive>.Logger.Msg("Close to clue?");
							BookInstance book = currentGoal.GetComponent<BookInstance>();
							CombinationLockButtonInstance enclocklea = currentGoal.GetComponent<CombinationLockButtonInstance>();
							CombinationLockInstance theresbigbulge = currentGoal.GetComponent<CombinationLockInstance>();
							EggInstance egg = currentGoal.GetComponent<EggInstance>();
							RitualItemInstance item = currentGoal.GetComponent<RitualItemInstance>();
							RitualPentagramInstance pentagram = currentGoal.GetComponent<RitualPentagramInstance>();
							TapeInstance tape = currentGoal.GetComponent<TapeInstance>();
							if (book != null)
							{
								foreach (GoalInstance goal in StageScript.Instance.Goals)
								{
									if (goal == null) continue;

									if (goal is BookInstance)
									{
										currentSplit.Contextualize(goal.gameObject);
										currentSplit.Remember(goal.gameObject);
									}
								}
								if (!seen)
								{
									StageScript.Instance.ContextualChatReceived(__instance.Controller.PlayerSlot, ContextualTypes.Book, 0, 0, 0);
								}
							}
							if (enclocklea != null || theresbigbulge != null)
							{
								foreach (GoalInstance goal in StageScript.Instance.Goals)
								{
									if (goal == null) continue;

									if (goal is CombinationLockButtonInstance || goal is CombinationLockInstance)
									{
										currentSplit.Contextualize(goal.gameObject);
										currentSplit.Remember(goal.gameObject);
									}
								}
								if (!seen)
								{
									StageScript.Instance.ContextualChatReceived(__instance.Controller.PlayerSlot, ContextualTypes.Book, 0, 0, 0);
								}
							}
							if (egg != null)
							{
								if (!seen)
								{
									StageScript.Instance.ContextualChatReceived(__instance.Controller.PlayerSlot, ContextualTypes.Book, 0, 0, 0);
								}
							}
							if (item != null || pentagram != null)
							{
								foreach (GoalInstance goal in StageScript.Instance.Goals)
								{
									if (goal == null) continue;

									if (goal is RitualItemInstance || goal is RitualPentagramInstance)
									{
										currentSplit.Contextualize(goal.gameObject);
										currentSplit.Remember(goal.gameObject);
									}
								}
								if (!seen)
								{
									StageScript.Instance.ContextualChatReceived(__instance.Controller.PlayerSlot, ContextualTypes.Book, 0, 0, 0);
								}
							}
							if (tape != null)
							{
								if (!seen)
								{
									StageScript.Instance.ContextualChatReceived(__instance.Controller.PlayerSlot, ContextualTypes.Tape, 0, 0, 0);
								}
							}
							if (!seen) currentSplit.Contextualize(currentGoal);
							if (!remembered) currentSplit.Remember(currentGoal);

							// The group's goal is replaced only when it is not a decoy and is
							// either unset, not a goal, or already cleared. A live goal is kept
							// even when a nearer one appears.
							Decoy currentDecoy = currentSplit.CurrentGoal?.GetComponent<Special>() as Decoy;
							GoalInstance currentReal = currentSplit.CurrentGoal?.GetComponent<GoalInstance>();

							if (currentDecoy == null && (currentReal == null || currentReal != null && currentReal.IsCleared))
							{
								currentSplit.CurrentGoal = currentGoal;
							}
						}
						else
						{
							Melon<Competitive>.Logger.Msg("Using compass?");
							Melon<Competitive>.Logger.Msg($"currentGoal == null ? {currentGoal == null}");
							// Beyond 20 units, the bot only acts if it can use the compass. The
							// family is remembered but not contextualised.
							if (__instance.Controller.Data.CanUseCompass)
							{
								if (!remembered) usingGenericCompass = true;
								BookInstance book = currentGoal.GetComponent<BookInstance>();
								CombinationLockButtonInstance enclocklea = currentGoal.GetComponent<CombinationLockButtonInstance>();
								CombinationLockInstance theresbigbulge = currentGoal.GetComponent<CombinationLockInstance>();
								EggInstance egg = currentGoal.GetComponent<EggInstance>();
								RitualItemInstance item = currentGoal.GetComponent<RitualItemInstance>();
								RitualPentagramInstance pentagram = currentGoal.GetComponent<RitualPentagramInstance>();
								TapeInstance tape = currentGoal.GetComponent<TapeInstance>();
								Melon<Competitive>.Logger.Msg("Checked all components.");
								if (book != null)
								{
									Melon<Competitive>.Logger.Msg("We got a fucking book.");
									foreach (GoalInstance goal in StageScript.Instance.Goals)
									{
										if (goal == null) continue;

										if (goal is BookInstance)
										{
											currentSplit.Remember(goal.gameObject);
										}
									}
								}
								if (enclocklea != null || theresbigbulge != null)
								{
									Melon<Competitive>.Logger.Msg("We got a fucking chest.");
									foreach (GoalInstance goal in StageScript.Instance.Goals)
									{
										if (goal == null) continue;

										if (goal is CombinationLockButtonInstance || goal is CombinationLockInstance)
										{
											currentSplit.Remember(goal.gameObject);
										}
									}
								}
								if (item != null || pentagram != null)
								{
									Melon<Competitive>.Logger.Msg("We got a fucking ritual.");
									foreach (GoalInstance goal in StageScript.Instance.Goals)
									{
										if (goal == null) continue;

										if (goal is RitualItemInstance || goal is RitualPentagramInstance)
										{
											currentSplit.Remember(goal.gameObject);
										}
									}
								}
								if (egg != null || tape != null)
								{
									Melon<Competitive>.Logger.Msg("We got a fucking smth.");
									currentSplit.Remember(currentGoal);
								}
								Melon<Competitive>.Logger.Msg("Better remember that shit.");
								if (!remembered) currentSplit.Remember(currentGoal);
								Melon<Competitive>.Logger.Msg("Best bet we remember that shit.");

								Decoy currentDecoy = currentSplit.CurrentGoal?.GetComponent<Special>() as Decoy;
								GoalInstance currentReal = currentSplit.CurrentGoal?.GetComponent<GoalInstance>();
								Melon<Competitive>.Logger.Msg("Checked the decoy and goal instances.");

								if (currentDecoy == null && (currentReal == null || currentReal != null && currentReal.IsCleared))
								{
									Melon<Competitive>.Logger.Msg("Goal assignment therapy.");
									currentSplit.CurrentGoal = currentGoal;
									// The compass is only spent when the candidate was unknown to
									// every group and actually became the group's goal.
									if (usingGenericCompass) __instance.Controller.UsedCompass();
								}
							}
						}
					}
					Melon<Competitive>.Logger.Msg(__instance.Controller.Data.Definition.Id + " K");

					Melon<Competitive>.Logger.Msg($"CurrentSplit == null ? {currentSplit == null}");

					// The leader heads to the group's goal, shouting as a ghost within 20 units
					// when allowed, or wanders to a random point when the group has no goal.
					if (currentSplit.Leader != null && __instance.Controller == currentSplit.Leader)
					{
						if (currentSplit.CurrentGoal != null)
						{
							Melon<Competitive>.Logger.Msg("There is a current splitting goal for the leader.");
							if (Vector3.Distance(__instance.Controller.transform.position, currentSplit.CurrentGoal.transform.position) < 20f && __instance.Controller.Data.IsGhost && __instance.Controller.Data.CanShout) __instance.Controller.Shout();
							__args[0] = 10f;
							__args[1] = currentSplit.CurrentGoal.transform.position;
							___state = SurvivorBotEntityMovement.SurvivorStates.MovingToGoal;
							___targetGoal = currentSplit.CurrentGoal;
							__result = ABPath.Construct(__instance.Controller.transform.position, currentSplit.CurrentGoal.transform.position);
							return false;
						}
						else
						{
							Melon<Competitive>.Logger.Msg("There is no current splitting goal for the leader.");
							RandomPath wander = RandomPath.Construct(__instance.Controller.transform.position, 50000);
							__args[0] = 10f;
							__args[1] = wander.endPoint;
							___state = SurvivorBotEntityMovement.SurvivorStates.Wandering;
							__result = ABPath.Construct(__instance.Controller.transform.position, wander.endPoint);
							return false;
						}
					}
					Melon<Competitive>.Logger.Msg(__instance.Controller.Data.Definition.Id + " L");

					Melon<Competitive>.Logger.Msg("The current survivor is not a leader.");
					__args[0] = 1f;
					// A non-leader follows the next member in the group list, wrapping at the end.
					// In group A, B, C, B follows C and C follows A. It sprints when more than 10
					// units behind.
					__args[1] = currentSplit.Investigators[(currentSplit.Investigators.IndexOf(__instance.Controller) + 1) % currentSplit.Investigators.Count].transform.position;
					___state = SurvivorBotEntityMovement.SurvivorStates.FollowingSurvivor;
					___sprint = Vector3.Distance(__instance.Controller.transform.position, currentSplit.Investigators[(currentSplit.Investigators.IndexOf(__instance.Controller) + 1) % currentSplit.Investigators.Count].transform.position) > 10f;
					__result = ABPath.Construct(__instance.Controller.transform.position, currentSplit.Investigators[(currentSplit.Investigators.IndexOf(__instance.Controller) + 1) % currentSplit.Investigators.Count].transform.position);
					return false;
				}
				catch (Exception err)
				{
					// Any exception logs and hands the decision back to the original method.
					Melon<Competitive>.Logger.Error(err);
					return true;
				}
			}
		}

		#endregion Investigator AI
	}
}
