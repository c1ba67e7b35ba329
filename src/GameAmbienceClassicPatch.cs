/*
 * In ranked mode, stops the jukebox when the classic ambience starts and skips its ambience
 * updates.
 */
using MelonLoader;
using HarmonyLib;
using UnityEngine;

namespace Competitive
{
	public static partial class Patches
	{
		public static class GameAmbienceClassicPatch
		{
			public static void Start()
			{
				if (!Localizer.Ranked) { return; }

				JukeboxScript.Instance.Stop();
			}

			public static bool updateAmbience()
			{
				if (!Localizer.Ranked) { return true; }

				return false;
			}
		}
	}
}
