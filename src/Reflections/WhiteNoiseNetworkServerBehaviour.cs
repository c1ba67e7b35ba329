/*
 * Looks up WhiteNoiseNetworkServerBehaviour by name and wraps its public SetLevel and
 * SetRandomLevel methods. The type field comes first because both invokers are built from it
 * during static initialization.
 */
using System;
using HarmonyLib;
using PlayerInput;
using Logic;

namespace Competitive.Reflections
{
    public static class WhiteNoiseNetworkServerBehaviour
    {
        public static readonly System.Type whiteNoiseNetworkServerBehaviourType = AccessTools.TypeByName("WhiteNoiseNetworkServerBehaviour");
        public static readonly FastInvokeHandler SetLevel = MethodInvoker.GetHandler(whiteNoiseNetworkServerBehaviourType.GetMethod("SetLevel"));
        public static readonly FastInvokeHandler SetRandomLevel = MethodInvoker.GetHandler(whiteNoiseNetworkServerBehaviourType.GetMethod("SetRandomLevel"));
    }
}
