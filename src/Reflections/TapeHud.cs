/*
 * Wraps the private instance method updateLabels of TapeHud in an invoker; the target passed must
 * be a TapeHud.
 */
using System.Reflection;
using HarmonyLib;
using Logic;

namespace Competitive.Reflections
{
    public static class TapeHud
    {
        public static readonly FastInvokeHandler updateLabels = MethodInvoker.GetHandler(typeof(global::TapeHud).GetMethod("updateLabels", BindingFlags.Instance |
            BindingFlags.NonPublic));
    }
}
