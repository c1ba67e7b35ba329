/*
 * Makes Continue on the ranked results panel always return to the match lobby.
 */
using MelonLoader;
using HarmonyLib;
using Milkstone.Core;

namespace Competitive
{
	public static partial class Patches
	{
		#region RankedResult

		public static class RankedResult
		{
			public static bool Continue()
			{
				PanelManager.Instance.Switch("UI/Menu/MatchLobby", true, true);

				return false;
			}
		}

		#endregion RankedResult
	}
}
