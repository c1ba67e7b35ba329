/*
 * Overrides flashlight stat lookups in ranked mode. Each stat is taken from the flashlight
 * definition, and an optional per-flashlight offset from the balance tables is then added.
 */
using MelonLoader;

namespace Competitive
{
	public static partial class Patches
	{
		/// <summary>
		/// Balance is done here.
		/// </summary>
		public static class FlashlightDefinitionPatch
		{
			public static bool GetStat
			(
				object[] __args,
				FlashlightDefinition __instance,
				ref SurvivorStatValues __result
			)
			{
				if (!Localizer.Ranked) { return true; }

				var stat = (SurvivorStats)__args[0];

				// The query is only logged for developers outside a stage, and only for Bravery,
				// so menu browsing produces one log line per flashlight.
				if (Developer.IsDeveloper && !BaseStageScript.HasInstance && stat == SurvivorStats.Bravery)
				{
					Melon<Competitive>.Logger.Msg(
						"The Flashlight " + __instance.Id + " was queried."
					);
				}

				// Speed is capped at Average, so a flashlight can lower speed but not raise it.
				// Any stat not listed, such as Bravery, reads as Average.
				SurvivorStatValues value = stat switch
				{
					SurvivorStats.Speed => __instance.Speed < SurvivorStatValues.Average ? __instance.Speed : SurvivorStatValues.Average,
					SurvivorStats.Endurance => __instance.Endurance,
					SurvivorStats.Stealth => __instance.Stealth,
					SurvivorStats.Exploration => __instance.Exploration,
					_ => SurvivorStatValues.Average
				};

				// The offset is applied only when both the flashlight id and the stat have an
				// entry in the table. Otherwise the value is left unchanged.
				if (Balance.Flashlights.Differences.ContainsKey(__instance.Id) && Balance.Flashlights.Differences[__instance.Id].ContainsKey(stat)) value += Balance.Flashlights.Differences[__instance.Id][stat];

				__result = value;

				return false;
			}
		}
	}
}
