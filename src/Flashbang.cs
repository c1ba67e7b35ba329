/*
 * Replaces the flashbang's start in ranked mode. The flashbang is thrown with a randomised impulse
 * and spin, and after a fixed delay a coroutine applies the hit to a nearby creature, spawns the
 * explosion and destroys the object. The survivor captured by the patch is passed to the coroutine
 * as the one credited with the hit.
 */
using HarmonyLib;
using MelonLoader;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace Competitive
{
	public static partial class Patches
	{
		public static class Flashbang
		{
			public static bool Start
			(
				global::Flashbang __instance,
				ref float ___startTime,
				ref SurvivorController ___survivor
			)
			{
				if (!Localizer.Ranked) { return true; }

				// The private start time is set here as well, since the original Start, which is
				// skipped, never sets it.
				___startTime = Time.time;
				Rigidbody rigidbody = __instance.GetComponent<Rigidbody>();

				if (rigidbody != null)
				{
					// The throw direction is the forward vector turned by a random yaw between
					// −10° and +10°, plus an upward component of 0.5 to 0.6, then normalised
					// before the 9-unit impulse.
					Vector3 direction = Quaternion.Lerp(Quaternion.AngleAxis(-10f, Vector3.up), Quaternion.AngleAxis(10f, Vector3.up), UnityEngine.Random.value) * __instance.transform.forward + Vector3.up * UnityEngine.Random.Range(0.5f, 0.6f);
					direction.Normalize();

					rigidbody.AddForce(direction * 9f, ForceMode.Impulse);
					// The integer overload of Random.Range excludes its upper bound, so each
					// torque axis gets a value from 3 to 7.
					rigidbody.AddRelativeTorque(Vector3.right * UnityEngine.Random.Range(3, 8));
					rigidbody.AddRelativeTorque(Vector3.up * UnityEngine.Random.Range(3, 8));
				}

				__instance.StartCoroutine(UpdateLight(__instance, ___survivor));

				return false;
			}

			/// <summary>
			/// Waits 1.5 seconds and then resolves the blast. The flashbang object is destroyed at
			/// the end whether or not the creature was hit.
			/// </summary>
			public static System.Collections.IEnumerator UpdateLight(global::Flashbang flashbang, SurvivorController survivor)
			{
				yield return new WaitForSeconds(1.5f); 

				// The creature is only hit when it is closer than 10 units and not invisible.
				if (Vector3.Distance(StageScript.Instance.Monster.transform.position, flashbang.transform.position) < 10f && !StageScript.Instance.Monster.Data.IsInvisible)
				{
					StageScript.Instance.Monster.Data.FlashbangHit(survivor);
				}

				if (flashbang.ExplosionPrefab != null)
				{
					UnityEngine.Object.Instantiate(flashbang.ExplosionPrefab, flashbang.transform.position, Quaternion.identity);
				}

				UnityEngine.Object.Destroy(flashbang.gameObject);
			}
		}
	}
}
