/*
 * In competitive mode, this replaces a thrown flashbang's start-up. It gives the grenade a
 * randomized throw and spin, then a coroutine waits 1.5 seconds, stuns the monster if it is close
 * and visible, spawns the explosion and destroys the grenade. Outside competitive mode, the game's
 * own Start runs.
 */
using HarmonyLib;
using Milkstone.GameUtils.Mode;
using Milkstone.UnityExtensions;
using Pro;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Competitive.Prefixes
{
    public static class Flashbang
    {
        public static void Harmonize(Harmony Patcher)
        {
            Patcher.Patch(
                typeof(global::Flashbang).GetMethod("Start", Plugin.All),
                prefix: new HarmonyMethod(typeof(Flashbang).GetMethod(nameof(Start))),
                finalizer: new HarmonyMethod(typeof(Plugin).GetMethod(nameof(Plugin.Finalizer)))
            );
        }
        /// <summary>
        /// ___startTime and ___survivor are the grenade's private fields injected by Harmony.
        /// startTime is still set so that anything reading it sees the throw time.
        /// </summary>
        public static bool Start(global::Flashbang __instance, ref float ___startTime, SurvivorController ___survivor)
        {
            if (!Localizer.Competitive)
            {
                return true;
            }

            ___startTime = Time.time;
            Rigidbody rigidbody = __instance.GetComponent<Rigidbody>();
            if (rigidbody != null)
            {
                // The throw direction is the grenade's forward vector turned by a random yaw
                // between -10 and 10 degrees, plus an upward part of 0.5 to 0.6. After
                // normalizing, the impulse of 9 gives the same speed whatever the lift.
                Vector3 forward = Quaternion.Lerp(Quaternion.AngleAxis(-10f, Vector3.up), Quaternion.AngleAxis(10f, Vector3.up), UnityEngine.Random.value) * __instance.transform.forward + Vector3.up * UnityEngine.Random.Range(0.5f, 0.6f);
                forward.Normalize();
                rigidbody.AddForce(forward * 9f, ForceMode.Impulse);
                // The integer Range overload excludes its upper bound, so each torque axis gets 3
                // to 7.
                rigidbody.AddRelativeTorque(Vector3.right * UnityEngine.Random.Range(3, 8));
                rigidbody.AddRelativeTorque(Vector3.up * UnityEngine.Random.Range(3, 8));
            }
            __instance.StartCoroutine(UpdateLight(__instance, ___survivor));
            return false;
        }

        public static IEnumerator UpdateLight(global::Flashbang flashbang, SurvivorController survivor)
        {
            yield return new WaitForSeconds(1.5f);

            // Distance is measured from where the grenade lies when it goes off. A monster 10
            // units away or more, or an invisible one, takes no hit. The survivor who threw the
            // grenade is passed on with the hit.
            if (Vector3.Distance(global::StageScript.Instance.Monster.transform.position, flashbang.transform.position) < 10f && !global::StageScript.Instance.Monster.Data.IsInvisible)
            {
                global::StageScript.Instance.Monster.Data.FlashbangHit(survivor);
            }
            if (flashbang.ExplosionPrefab != null)
            {
                UnityEngine.Object.Instantiate(flashbang.ExplosionPrefab, flashbang.transform.position, Quaternion.identity);
            }
            UnityEngine.Object.Destroy(flashbang.gameObject);
        }
    }
}
