/*
 * Exposes the game's lobby tag online-status refresh as a reusable delegate.
 */
using HarmonyLib;
using System;
using UnityEngine;

namespace Competitive
{
    public static class Harmonizer
    {
        public static class LobbyPlayerTag
        {
            /// <summary>
            /// The object argument is the tag instance to refresh.
            /// </summary>
            public static Action<object> updateOnline = AccessTools
                .MethodDelegate<Action<object>>(AccessTools.Method("LobbyPlayerTag:updateOnline"));
        }
    }
}
