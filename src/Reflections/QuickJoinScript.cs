/*
 * Gives access to private members of the game's QuickJoinScript: five methods through invokers and
 * three fields through typed references that read and write the live field. The type comes from
 * typeof rather than a lookup by name, so it is bound at compile time.
 */
using System.Reflection;
using HarmonyLib;
using PlayerInput;
using Milkstone.Utils;
using Logic;

namespace Competitive.Reflections
{
    /// <summary>
    /// This class is also named QuickJoinScript, so each reference to the game type is written as
    /// global::QuickJoinScript.
    /// </summary>
    public static class QuickJoinScript
    {
        public static readonly FastInvokeHandler CompareSessions = MethodInvoker.GetHandler(typeof(global::QuickJoinScript).GetMethod("CompareSessions", BindingFlags.Instance | BindingFlags.NonPublic));
        public static readonly FastInvokeHandler CreateInvisibleSession = MethodInvoker.GetHandler(typeof(global::QuickJoinScript).GetMethod("CreateInvisibleSession", BindingFlags.Instance | BindingFlags.NonPublic));
        /// <summary>
        /// FieldRef returns a ref, so assigning through cancel(instance) replaces the script's own
        /// Future&lt;bool&gt;.
        /// </summary>
        public static readonly AccessTools.FieldRef<global::QuickJoinScript, Future<bool>> cancel = AccessTools.FieldRefAccess<global::QuickJoinScript, Future<bool>>(typeof(global::QuickJoinScript).GetField("cancel", BindingFlags.Instance | BindingFlags.NonPublic));
        public static readonly AccessTools.FieldRef<global::QuickJoinScript, AIDifficulties> difficulty = AccessTools.FieldRefAccess<global::QuickJoinScript, AIDifficulties>(typeof(global::QuickJoinScript).GetField("difficulty", BindingFlags.Instance | BindingFlags.NonPublic));
        public static readonly AccessTools.FieldRef<global::QuickJoinScript, UILabel> label = AccessTools.FieldRefAccess<global::QuickJoinScript, UILabel>(typeof(global::QuickJoinScript).GetField("label", BindingFlags.Instance | BindingFlags.NonPublic));
        public static readonly FastInvokeHandler JoinServer = MethodInvoker.GetHandler(typeof(global::QuickJoinScript).GetMethod("JoinServer", BindingFlags.Instance | BindingFlags.NonPublic));
        public static readonly FastInvokeHandler OnTeamSelected = MethodInvoker.GetHandler(typeof(global::QuickJoinScript).GetMethod("OnTeamSelected", BindingFlags.Instance | BindingFlags.NonPublic));
        public static readonly FastInvokeHandler SetupServer = MethodInvoker.GetHandler(typeof(global::QuickJoinScript).GetMethod("SetupServer", BindingFlags.Instance | BindingFlags.NonPublic));
    }
}
