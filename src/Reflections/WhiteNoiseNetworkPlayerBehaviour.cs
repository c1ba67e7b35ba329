/*
 * Looks up WhiteNoiseNetworkPlayerBehaviour by name once and builds invokers for four of its
 * public methods, plus references to seven private instance fields covering team, level, character
 * and equipment choices. The field references use object as the instance type, so a player
 * behaviour can be passed without a cast.
 */
using System;
using System.Reflection;
using HarmonyLib;
using PlayerInput;
using Logic;

namespace Competitive.Reflections
{
    public static class WhiteNoiseNetworkPlayerBehaviour
    {
        /// <summary>
        /// Static initializers run in the order they are written, so this type field must stay
        /// above the members that are built from it.
        /// </summary>
        public static readonly System.Type whiteNoiseNetworkPlayerBehaviourType = AccessTools.TypeByName("WhiteNoiseNetworkPlayerBehaviour");
        /// <summary>
        /// GetMethod with only a name finds public methods and throws AmbiguousMatchException if
        /// the name is overloaded.
        /// </summary>
        public static readonly FastInvokeHandler AutoSelectTeam = MethodInvoker.GetHandler(whiteNoiseNetworkPlayerBehaviourType.GetMethod("AutoSelectTeam"));
        public static readonly FastInvokeHandler ClearTeam = MethodInvoker.GetHandler(whiteNoiseNetworkPlayerBehaviourType.GetMethod("ClearTeam"));
        public static readonly FastInvokeHandler GetRank = MethodInvoker.GetHandler(whiteNoiseNetworkPlayerBehaviourType.GetMethod("GetRank"));
        public static readonly FastInvokeHandler SelectTeam = MethodInvoker.GetHandler(whiteNoiseNetworkPlayerBehaviourType.GetMethod("SelectTeam"));
        public static readonly AccessTools.FieldRef<object, int> level = AccessTools.FieldRefAccess<object, int>(whiteNoiseNetworkPlayerBehaviourType.GetField("level", BindingFlags.Instance | BindingFlags.NonPublic));
        public static readonly AccessTools.FieldRef<object, CharacterDefinition> selectedCharacter = AccessTools.FieldRefAccess<object, CharacterDefinition>(whiteNoiseNetworkPlayerBehaviourType.GetField("selectedCharacter", BindingFlags.Instance | BindingFlags.NonPublic));
        public static readonly AccessTools.FieldRef<object, ClothingDefinition> selectedClothing = AccessTools.FieldRefAccess<object, ClothingDefinition>(whiteNoiseNetworkPlayerBehaviourType.GetField("selectedClothing", BindingFlags.Instance | BindingFlags.NonPublic));
        public static readonly AccessTools.FieldRef<object, FlashlightDefinition> selectedFlashlight = AccessTools.FieldRefAccess<object, FlashlightDefinition>(whiteNoiseNetworkPlayerBehaviourType.GetField("selectedFlashlight", BindingFlags.Instance | BindingFlags.NonPublic));
        public static readonly AccessTools.FieldRef<object, int> selectedFlashlightSkin = AccessTools.FieldRefAccess<object, int>(whiteNoiseNetworkPlayerBehaviourType.GetField("selectedFlashlightSkin", BindingFlags.Instance | BindingFlags.NonPublic));
        /// <summary>
        /// The field is a nullable Teams, so a read can return null and a write can clear it.
        /// </summary>
        public static readonly AccessTools.FieldRef<object, Teams?> selectedTeam = AccessTools.FieldRefAccess<object, Teams?>(whiteNoiseNetworkPlayerBehaviourType.GetField("selectedTeam", BindingFlags.Instance | BindingFlags.NonPublic));
    }
}
