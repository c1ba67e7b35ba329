/*
 * Exposes the public Vector3 field LookAtWeights of LookAtIK as a ref accessor over object, and
 * keeps the type it looked up.
 */
using System;
using HarmonyLib;
using UnityEngine;

namespace Competitive.Reflections
{
    public static class LookAtIK
    {
        public static readonly AccessTools.FieldRef<object, Vector3> LookAtWeights = AccessTools.FieldRefAccess<object, Vector3>(AccessTools.TypeByName("LookAtIK").GetField("LookAtWeights"));
        public static readonly System.Type lookAtIKType = AccessTools.TypeByName("LookAtIK");
    }
}
