using MelonLoader;
using HarmonyLib;
using UnityEngine;

namespace Competitive
{
	public static partial class Patches
	{
		/// <summary>
		/// Tightens the compass for a local creature player in competitive games.
		/// </summary>
		public static class GameCompassPatch
		{
			public static void Start(GameCompass __instance)
			{
				if (StageScript.Instance.GameMode != GameModes.Competitive) { return; }

				if (StageScript.Instance.LocalCharacter is MonsterController)
				{
					__instance.MinDistanceAngle = 10f;
					__instance.Slices = 3;
					// Spread is one slice's share widened by 20%: 1 / 3 × 1.2 = 0.4.
					__instance.Spread = 1f / __instance.Slices * 1.2f;
				}
			}
		}
	}
}
