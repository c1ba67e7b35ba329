/*
 * Builds invokers for two private instance methods of LobbyPlayerPreview, looked up by name once
 * when the class is first used; each call must pass a LobbyPlayerPreview as its target.
 */
using System.Reflection;
using HarmonyLib;
using PlayerInput;
using Logic;

namespace Competitive.Reflections
{
    public static class LobbyPlayerPreview
    {
        public static readonly FastInvokeHandler UpdateDetails = MethodInvoker.GetHandler(AccessTools.TypeByName("LobbyPlayerPreview").GetMethod("UpdateDetails", BindingFlags.Instance | BindingFlags.NonPublic));
        public static readonly FastInvokeHandler UpdateDetailsLabel = MethodInvoker.GetHandler(AccessTools.TypeByName("LobbyPlayerPreview").GetMethod("UpdateDetailsLabel", BindingFlags.Instance | BindingFlags.NonPublic));
    }
}
