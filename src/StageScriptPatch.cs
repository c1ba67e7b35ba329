/*
 * Hooks stage events for competitive play. A goal clear records the position and survivor that
 * MonsterDataPatch.Teleport reads, and nearby compasses are reset. Match start resets the shared
 * catch counts, groups bot survivors into pairs and decides whether the match counts for rank.
 * Each update marks bot-creature matches invalid and adjusts what a local creature player sees.
 */
using HarmonyLib;
using UnityEngine;
using System;
using MelonLoader;
using Logic.Perks.Totems;
using Logic.Mode;
using Logic;
using System.Collections.Generic;

namespace Competitive
{
	public static partial class Patches
	{
		public static class StageScriptPatch
		{
			public static void ClearGoalPrefix(object[] __args)
			{
				// Argument 0 is the clearing survivor and argument 1 the goal. Both are stored
				// before the original runs, for the teleport redirect.
				Global.LastGoalPosition = ((GoalInstance)__args[1]).transform.position;
				Global.LastSurvivor = ((SurvivorController)__args[0]).Data;
			}

			public static void ClearGoalPostfix(object[] __args)
			{
				if (!Localizer.Ranked) { return; }

				SurvivorController survivor = (SurvivorController)__args[0];
				GoalInstance goal = (GoalInstance)__args[1];

				foreach (SurvivorController survivorController in StageScript.Instance.Survivors)
				{
					// Living survivors within 20 units of the cleared goal get their compass
					// cooldown reset to 0.
					if (Vector3.Distance(goal.gameObject.transform.position, survivorController.gameObject.transform.position) < 20f)
					{
						if (survivorController.Data.IsAlive) survivorController.Data.CompassCooldown.Value = 0f;
					}
				}
			}

			public static void StartGame(StageScript __instance)
			{
				Global.Catches.Clear();
				AI.Reset();
				Global.IsInvalid = false;
				// Bot creatures, solo survivors and fewer than two human survivors each make the
				// match invalid for rank.
				if (__instance.Monster.IsBot) Global.IsInvalid = true;
				if (__instance.InitialSurvivorCount == 1) Global.IsInvalid = true;
				int humanCount = 0;
				List<SurvivorController> partners = new List<SurvivorController>();
				foreach (SurvivorController survivor in __instance.Survivors)
				{
					// One catch counter is added per survivor in list order, so
					// SurvivorDataPatch.Catch can index it by the same position.
					Global.Catches.Add(0);
					// Bots are grouped in order into pairs. With 3 bots, A and B form a group and
					// C is added to that last group, giving one group of three.
					if (survivor.IsBot) partners.Add(survivor);
					if (partners.Count == 2)
					{
						Splits.Groups.Add(new Splits.Split(partners));
						partners = new List<SurvivorController>();
					}
					humanCount += survivor.IsBot ? 0 : 1;
					// Bots start with a full compass cooldown.
					if (survivor.IsBot) survivor.Data.CompassCooldown.MaxOut();
				}

				if (partners.Count > 0)
				{
					if (Splits.Groups.Count > 0) Splits.Groups[Splits.Groups.Count - 1].Investigators.Add(partners[0]);
					else Splits.Groups.Add(new Splits.Split(partners));
				}

				if (humanCount < 2) Global.IsInvalid = true;
			}

			public static void Update()
			{
				if (StageScript.Instance.GameMode != GameModes.Competitive) { return; }
				if (StageScript.Instance.State != StageScript.StageState.Started) { return; }

				// A bot creature makes the match invalid until at least one goal has been cleared.
				if (StageScript.Instance.Monster != null && StageScript.Instance.Monster.IsBot && StageScript.Instance.ClearedGoals < 1) Global.IsInvalid = true;

				if (StageScript.Instance.LocalCharacter is MonsterController monster)
				{
					foreach (var survivor in StageScript.Instance.Survivors)
					{
						if (survivor == null) continue;

						if (survivor.Data.IsGhost)
						{
							// A local creature player never sees ghost survivors, because their
							// renderers are turned off every update.
							Renderer[] renderers = survivor.gameObject.GetComponentsInChildren<Renderer>();
							foreach (Renderer sprite in renderers)
							{
								sprite.enabled = false;
							}
						}
					}

					if (monster.Data.HighlightingDisabled) { return; }

					foreach (Totem totem in StageScript.Instance.Totems)
					{
						if (totem == null) continue;

						float dist = Vector3.Distance(totem.transform.position, monster.transform.position);

						// Totems 5 or more units away that have not detected anyone are outlined
						// in magenta.
						if (dist >= 5f && totem.DetectedSurvivors.Count == 0)
						{
							var helper = totem.GetComponentInChildren<HighlighterHelper>();

							helper?.ConstantOn(new Color(1f, 0f, 1f), 0.001f);
						}
					}
				}
			}
		}
	}
}
