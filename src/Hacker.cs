/*
 * In competitive games, sets the perk's ItemEffectMultiplier field to 1 on the second argument
 * before the original method runs.
 */
using HarmonyLib;
using System;
using System.Reflection;

namespace Competitive
{
    public static partial class Patches
    {
        public static class Hacker
        {
            public static bool Instance(object[] __args)
            {
                if (StageScript.Instance.GameMode != GameModes.Competitive) { return true; }

                // The perk type is resolved by name, and the field is written on __args[1], so
                // that argument must be an instance of that type.
                Type HackerType = AccessTools.TypeByName("Logic.Perks.Hacker");

                HackerType.GetField("ItemEffectMultiplier").SetValue(__args[1], 1f);

                return true;
            }
        }
    }
}
