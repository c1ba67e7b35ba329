/*
 * Replaces character selection in the lobby gallery. The choice is saved as the default, and then
 * either the match lobby or the skin gallery for that character opens.
 */
using HarmonyLib;

namespace Competitive
{
	public static partial class Patches
	{
		public static class LobbyGalleryHandlerPatch
		{
			public static bool OnCharacterSelected(object[] __args, LobbyGalleryHandler __instance, ref bool ___lockInteractions)
			{
				CharacterDefinition character = (CharacterDefinition)__args[0];
				// SaveDefaultCharacter is a private method declared on GalleryCharacterHandler and
				// is invoked on this lobby handler instance, so the save runs even when no
				// character is chosen.
				var save = typeof(GalleryCharacterHandler).GetMethod("SaveDefaultCharacter",
					System.Reflection.BindingFlags.Instance
					| System.Reflection.BindingFlags.NonPublic);
				save.Invoke(__instance, new object[] { character });

				// A null selection ends the fade and returns to the match lobby.
				if (character == null)
				{
					PanelManager.Instance.EndFade(PanelManager.EndFadeOptions.OnTheMove);
					PanelManager.Instance.Switch("UI/Menu/MatchLobby", true, true);
				} else
				{
					PanelManager.Instance.Push(GalleryListMenu.CreateGalleryList(new LobbySkinGalleryHandler(character)), true, false);
				}

				return false;
			}
		}
	}
}
