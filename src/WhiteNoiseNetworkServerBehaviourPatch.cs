/*
 * Lets the server's level setter run unchanged in every mode, since both branches return true.
 */
using HarmonyLib;
using MelonLoader;
using UnityEngine;
using UnityEngine.Networking;

namespace Competitive
{
	public static partial class Patches
	{
		public static class WhiteNoiseNetworkServerBehaviourPatch
		{
			public static bool SetLevel()
			{
				if (Localizer.Ranked) { return true; }

				return true;
			}
		}
	}
}
