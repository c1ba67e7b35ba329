/*
 * Attaches an empty postfix, along with the plugin's Finalizer, to the MonsterData constructor
 * that takes a controller, a clothing definition and a totem definition; the postfix itself
 * changes nothing.
 */
using HarmonyLib;
using System;

namespace Competitive.Postfixes
{
    public static class MonsterData
    {
        public static void Constructor(global::MonsterData __instance) {  }

        public static void Harmonize(Harmony Patcher) => Patcher.Patch(typeof(global::MonsterData).GetConstructor(new Type[3] { typeof(MonsterController), typeof(MonsterClothingDefinition), typeof(TotemDefinition) }), postfix: new HarmonyMethod(typeof(MonsterData).GetMethod("Constructor")), finalizer: new HarmonyMethod(typeof(Plugin).GetMethod("Finalizer")));
    }
}
