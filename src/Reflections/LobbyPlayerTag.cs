/*
 * Caches reflection accessors for two non-public members of the game's LobbyPlayerTag: the static
 * Color field DeadColor and the instance method updateOnline, which must be called with a
 * LobbyPlayerTag as its target.
 */
using System.Reflection;
using HarmonyLib;
using PlayerInput;
using Logic;
using UnityEngine;

namespace Competitive.Reflections
{
    public static class LobbyPlayerTag
    {
        public static readonly AccessTools.FieldRef<object, Color> DeadColor = AccessTools.FieldRefAccess<object, Color>(AccessTools.TypeByName("LobbyPlayerTag").GetField("DeadColor",
            BindingFlags.Static | BindingFlags.NonPublic));
        public static readonly HarmonyLib.FastInvokeHandler updateOnline = HarmonyLib.MethodInvoker.GetHandler(AccessTools.TypeByName("LobbyPlayerTag").GetMethod("updateOnline",
            BindingFlags.Instance |
            BindingFlags.NonPublic));
    }
}
