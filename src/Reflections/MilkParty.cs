/*
 * Wraps the getters of three public MilkParty properties, HasParty, Instance and Party, as
 * invokers, so each value is read by calling its handler instead of the property itself.
 */
using HarmonyLib;

namespace Competitive.Reflections
{
    public static class MilkParty
    {
        public static readonly FastInvokeHandler HasParty = MethodInvoker.GetHandler(AccessTools.TypeByName("MilkParty").GetProperty("HasParty").GetGetMethod());
        public static readonly FastInvokeHandler Instance = MethodInvoker.GetHandler(AccessTools.TypeByName("MilkParty").GetProperty("Instance").GetGetMethod());
        public static readonly FastInvokeHandler Party = MethodInvoker.GetHandler(AccessTools.TypeByName("MilkParty").GetProperty("Party").GetGetMethod());
    }
}
