/*
 * Overrides global balance formulas with fixed or derived values, mostly only while ranked mode is
 * on. Each bool method is a prefix that writes __result and returns false to replace the game's
 * value, or returns true to keep the original formula. Most overrides catch exceptions, log them
 * and fall back to the original.
 */
using MelonLoader;
using System;

namespace Competitive
{
	public static partial class Patches
	{
		/// <summary>
		/// This class' methods set global game equations.
		/// </summary>
		public static class GameGlobalsPatch
		{
			/// <summary>
			/// This duration override is not gated on ranked mode. Items default to 4.5, and
			/// earplugs, heart monitors, signal jammers and bandages get their own values.
			/// </summary>
			public static bool SurvivorUseConsumibleItemDuration(object[] __args, ref float __result)
			{
				var item = (ConsumibleItems)__args[0];

				float baseDuration = 4.5f;

				if (item == ConsumibleItems.EarPlug) baseDuration = 6f;
				if (item == ConsumibleItems.HeartMonitor) baseDuration = 1f;
				if (item == ConsumibleItems.SignalJammer) baseDuration = 0f;
				if (item == ConsumibleItems.Bandage) baseDuration = 1f;

				__result = baseDuration;

				return false;
			}

			/// <summary>
			/// Logs the stat and always lets the original multiplier run, so it only traces calls.
			/// </summary>
			public static bool MonsterSpeedMultiplier(object[] __args)
			{
				var stat = (SurvivorStatValues)__args[0];
				Melon<Competitive>.Logger.Msg($"Monster Speed: {(int)stat}");
				return true;
			}

			public static bool SurvivorSpeedMultiplier(object[] __args)
			{
				var stat = (SurvivorStatValues)__args[0];
				Melon<Competitive>.Logger.Msg($"Survivor Speed: {(int)stat}");
				return true;
			}

			/// <summary>
			/// This method sets the speed debuff for being wounded.
			/// </summary>
			public static bool SurvivorWoundedSpeed
			(
				object[] __args,
				ref float __result
			)
			{
				// Lives is a bounded counter. The speed loss is 0.05 per missing life, divided by
				// vitality.
				if (!Localizer.Ranked) { return true; }

				var lifeStat = (Milkstone.Utils.LimitedInt)__args[0];
				float vitality = (float)__args[1];

				if (lifeStat.IsMaxedOut)
				{
					__result = 1.0f;
				}
				else
				{
					// For example, max 3 and value 1 give 2 lost lives and a raw loss of 0.1. With
					// vitality 2 the result is 1 − 0.1 / 2 = 0.95.
					float lostLives = lifeStat.MaxValue - lifeStat.Value;
					float lifelySpeedLoss = 0.05f * lostLives;
					__result = 1.0f - lifelySpeedLoss / vitality;
				}

				return false;
			}

			public static bool ConsumibleSpawnCountByType
			(
				object[] __args,
				ref int __result
			)
			{
				if (!Localizer.Ranked) { return true; }

				try
				{
					var type = (ConsumibleItems)__args[0];

					// Any item type not listed spawns 0 times in ranked mode.
					switch (type)
					{
						case ConsumibleItems.EarPlug:
							__result = 2;
							break;
						case ConsumibleItems.Lightstick:
							__result = 1;
							break;
						case ConsumibleItems.MapScraps:
							__result = 2;
							break;
						case ConsumibleItems.Bandage:
							__result = 2;
							break;
						case ConsumibleItems.Dog:
							__result = 1;
							break;
						case ConsumibleItems.HeartMonitor:
							__result = 2;
							break;
						case ConsumibleItems.SignalJammer:
							__result = 2;
							break;
						default:
							__result = 0;
							break;
					}

					return false;
				}
				catch (Exception err)
				{
					Melon<Competitive>.Logger.Error(err);
					return true;
				}
			}

			public static bool FinalePickCount(ref int __result)
			{
				if (!Localizer.Ranked) { return true; }

				try
				{
					// Two finale picks per starting survivor, minus one for each survivor lost.
					// For example, 4 starting and 3 remaining give 8 − 1 = 7.
					int lost = StageScript.Instance.InitialSurvivorCount - StageScript.Instance.CurrentSurvivorCount;

					__result = StageScript.Instance.InitialSurvivorCount * 2 - lost;

					return false;
				}
				catch (Exception err)
				{
					Melon<Competitive>.Logger.Error(err);
					return true;
				}
			}

			public static bool FinaleSpawnCount(object[] __args, ref int __result)
			{
				if (!Localizer.Ranked) { return true; }

				try
				{
					int lost = StageScript.Instance.InitialSurvivorCount - StageScript.Instance.CurrentSurvivorCount;
					var partificalCount = (int)__args[0];

					// With the same loss count, an argument of 4 and 1 survivor lost give 4 × 2 −
					// 1 + 1 = 8.
					__result = partificalCount * 2 - lost + 1;

					return false;
				}
				catch (Exception err)
				{
					Melon<Competitive>.Logger.Error(err);
					return true;
				}
			}

			public static bool Goals_BookSpawnCount(object[] __args, ref int __result)
			{
				if (!Localizer.Ranked) { return true; }

				try
				{
					var count = (int)__args[0];

					__result = count + 1;

					return false;
				}
				catch (Exception err)
				{
					Melon<Competitive>.Logger.Error(err);
					return true;
				}
			}

			/// <summary>
			/// Ranked mode always requires 6 ritual items, whatever the argument says.
			/// </summary>
			public static bool Goals_RitualItemsRequired(object[] __args, ref int __result)
			{
				if (!Localizer.Ranked) { return true; }

				try
				{
					var count = (int)__args[0];

					__result = 6;

					return false;
				}
				catch (Exception err)
				{
					Melon<Competitive>.Logger.Error(err);
					return true;
				}
			}

			public static bool Goals_RitualItemsSpawnCount(object[] __args, ref int __result)
			{
				if (!Localizer.Ranked) { return true; }

				try
				{
					var count = (int)__args[0];
					__result = 6;

					return false;
				}
				catch (Exception err)
				{
					Melon<Competitive>.Logger.Error(err);
					return true;
				}
			}

			/// <summary>
			/// Only competitive games are changed. The third and fourth argument slots are set to 4
			/// and 2 and the result is fixed at 9. Other modes fall through to the original.
			/// </summary>
			public static bool GoalSpawnCount(object[] __args, ref int __result)
			{
				if (!Localizer.Ranked) { return true; }

				try
				{
					var partificalCount = (int)__args[0];
					var gameMode = (GameModes)__args[1];

					if (gameMode != GameModes.Competitive) { return true; }

					__args[2] = 4;
					__args[3] = 2;
					__result = 9;
					return false;
				}
				catch (Exception err)
				{
					Melon<Competitive>.Logger.Error(err);
					return true;
				}
			}

			public static bool MonsterBaseEndurance(ref float __result)
			{
				if (StageScript.Instance.GameMode != GameModes.Competitive) { return true; }

				__result = 5f;

				return false;
			}

			public static bool MonsterEnduranceGainOnFlashAmount(ref float __result)
			{
				if (StageScript.Instance.GameMode != GameModes.Competitive) { return true; }

				__result = 0.5f;

				return false;
			}

			/// <summary>
			/// Overwrites the survivor count by ref and still returns true, so the original
			/// cooldown formula runs as if there were 4 survivors.
			/// </summary>
			public static bool MonsterSkillCooldownFactor(ref int numberOfSurvivors)
			{
				if (StageScript.Instance.GameMode != GameModes.Competitive) { return true; }

				numberOfSurvivors = 4;

				return true;
			}
		}
	}
}
