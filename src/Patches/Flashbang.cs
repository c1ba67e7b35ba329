/*
 * In ranked mode, replaces the flashbang's launch and fuse. Start throws it with a randomized
 * impulse and starts UpdateLight. After 1.5 seconds, UpdateLight stuns the monster if it is close
 * and visible, spawns the explosion and destroys the flashbang.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Competitive.Patches
{
    public static class Flashbang
    {
        public static bool Start(global::Flashbang __instance, ref float ___startTime, ref global::SurvivorController ___survivor)
        {
            if (!Localizer.Competitive)
                return true;

            ___startTime = Time.time;

            Rigidbody rigidbody = __instance.GetComponent<Rigidbody>();
            if (rigidbody != null)
            {
                // The direction is forward turned by a random yaw between −10 and 10 degrees,
                // raised by 0.5 to 0.6 upward, then normalized so that the impulse of 9 alone sets
                // its strength.
                Vector3 normalized = (Quaternion.Lerp(Quaternion.AngleAxis(-10f, Vector3.up), Quaternion.AngleAxis(10f, Vector3.up), UnityEngine.Random.value) * __instance.transform.forward + Vector3.up * UnityEngine.Random.Range(0.5f, 0.6f)).normalized;
                rigidbody.AddForce(normalized * 9f, ForceMode.Impulse);
                // The integer Random.Range excludes its maximum, so each spin torque is 3 to 7.
                rigidbody.AddRelativeTorque(Vector3.right * UnityEngine.Random.Range(3, 8));
                rigidbody.AddRelativeTorque(Vector3.up * UnityEngine.Random.Range(3, 8));
            }
            __instance.StartCoroutine(UpdateLight(__instance, ___survivor));

            return false;
        }

        public static IEnumerator UpdateLight(global::Flashbang flashbang, global::SurvivorController survivor)
        {
            yield return new WaitForSeconds(1.5f);
            // The stun needs the monster within 10 units and not invisible; the explosion and
            // destroy run either way.
            if (Vector3.Distance(global::StageScript.Instance.Monster.transform.position, flashbang.transform.position) < 10f && !global::StageScript.Instance.Monster.Data.IsInvisible)
            {
                global::StageScript.Instance.Monster.Data.FlashbangHit(survivor);
            }
            if (flashbang.ExplosionPrefab != null)
            {
                UnityEngine.Object.Instantiate(flashbang.ExplosionPrefab, flashbang.transform.position, Quaternion.identity);
            }
            UnityEngine.Object.Destroy(flashbang.gameObject);
            yield break;
        }
    }
}
