/*
 * Replaces the lobby character pick and always skips the original handler. It stores the choice as
 * the default, then opens the skin gallery for the picked character. When nothing was picked, it
 * closes back to the match lobby instead.
 */
using System.Reflection;
using Milkstone.Game;

namespace Competitive.Patches
{
    public static class LobbyGalleryHandler
    {
        public static bool OnCharacterSelected(object[] __args, global::LobbyGalleryHandler __instance, ref bool ___lockInteractions)
        {
            CharacterDefinition definition = (CharacterDefinition)__args[0];
            // SaveDefaultCharacter is private on GalleryCharacterHandler, so it is fetched by
            // reflection and invoked on this instance even when the definition is null.
            MethodInfo SaveDefaultCharacter = typeof(global::GalleryCharacterHandler).GetMethod("SaveDefaultCharacter",
                BindingFlags.NonPublic | BindingFlags.Instance);
            SaveDefaultCharacter.Invoke(__instance, new object[] { definition });

            if (definition == null)
            {
                PanelManager.Instance.EndFade(PanelManager.EndFadeOptions.FORCE_CLOSE);
                PanelManager.Instance.Switch("UI/Menu/MatchLobby", true, true);
            }
            else
            {
                // Show the skin gallery
                PanelManager.Instance.Push(GalleryListMenu.CreateGalleryList(new LobbySkinGalleryHandler(definition)));
            }

            return false;
        }
    }
}
