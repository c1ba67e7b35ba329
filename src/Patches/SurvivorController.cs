/*
 * Replaces, for developer sessions only, how a survivor picks and uses the object in front of it
 * so that totems can be used directly. CheckInteractableObject picks the target: the nearest
 * survivor interactable, or a closer totem for human players, then a distance threshold for that
 * kind of object and a facing test. Interact then acts on whatever target was stored in the body.
 * A totem starts the disable routine on SurvivorData and skips the game's method. A totem spawn is
 * made non-collidable and the game's method still runs.
 */
using HarmonyLib;
using Logic.Items;
using Milkstone.Utils;
using MilkstoneUnityExtensions;
using System;
using UnityEngine;

namespace Competitive.Patches {
    public static class SurvivorController {
        [HarmonyPatch(typeof(global::SurvivorController), "Interact")]
        public static bool Interact(Action ___OnInteract, global::SurvivorController __instance) {
            if (!Competitive.Instance.IsDeveloper || __instance.Body.InteractableObject == null) return true;
            var totem = __instance.Body.InteractableObject.GetComponent<Totem>();
            var totem2 = __instance.Body.InteractableObject.GetComponent<TotemSpawn>();
            if (__instance.Data.IsAliveAndIdle && __instance.Data.CanInteract && !__instance.IsBot && __instance.Data.IsAlive) {
                if (totem != null) {
                    if (___OnInteract != null) ___OnInteract();
                    __instance.Body.ClearInteractableObject();
                    __instance.Data.DisableTotem(totem);
                    return false;
                }
                // This branch falls through to return true, so the game's own Interact still runs
                // afterwards, with the interactable already cleared.
                if (totem2 != null) {
                    if (___OnInteract != null) ___OnInteract();
                    totem2.GetComponent<Collider>().enabled = false;
                    __instance.Body.ClearInteractableObject();
                }
            }
            return true;
        }
        [HarmonyPatch(typeof(global::SurvivorController), "CheckInteractableObject", new Type[] { typeof(bool) })]
        public static bool CheckInteractableObject(object[] __args, global::SurvivorController __instance, ref GameObject __result) {
            if (!Competitive.Instance.IsDeveloper) return true;
            // The probe point sits 0.875 units above the survivor's position, and every distance
            // below is measured from it.
            var position = __instance.transform.position + new Vector3(0f, 0.875f, 0f);
            if (__instance.Data.IsAliveAndIdle) {
                if (__instance.Data.CanInteract) {
                    // sqrMagnitude starts as the squared distance to the nearest regular
                    // interactable and is lowered whenever a closer totem is found.
                    var singleBestFit = global::StageScript.Instance.GetNearestSurvivorInteractable(position, out var sqrMagnitude);
                    if (!__instance.IsBot) {
                        // Only human survivors scan the totem list, so bots never target a totem
                        // through this path. A null entry in the list is skipped.
                        for (int i = 0; i < global::StageScript.Instance.Totems.Count; i++) {
                            if (global::StageScript.Instance.Totems[i] != null && Vector3.SqrMagnitude(global::StageScript.Instance.Totems[i].gameObject.transform.position - position) < sqrMagnitude) {
                                sqrMagnitude = Vector3.SqrMagnitude(global::StageScript.Instance.Totems[i].gameObject.transform.position - position);
                                singleBestFit = global::StageScript.Instance.Totems[i].gameObject;
                            }
                        }
                    }
                    if (singleBestFit != null) {
                        float maxReach = 4f;
                        // Outer limit on squared distance: 4, which is 2 units. Every per-type
                        // threshold below is checked on top of this one.
                        if (sqrMagnitude <= maxReach) {
                            var goalInstance = singleBestFit.GetComponent<GoalInstance>();
                            // Per-type thresholds on squared distance; the default 1.5 is about
                            // 1.22 units. The totem value of 100 is cut back by the outer limit,
                            // so a totem is accepted anywhere inside 2 units.
                            float reach = 1.5f;
                            if (singleBestFit.GetComponent<Special>() != null) {
                                reach = 2f;
                            }
                            else if (singleBestFit.GetComponent<Totem>() != null) {
                                reach = 100f;
                            }
                            else if (singleBestFit.GetComponent<FinaleKeyInstance>() != null) {
                                reach = 2f;
                            }
                            else if (goalInstance != null) {
                                if (goalInstance is CombinationLockInstance) {
                                    reach = 2f;
                                }
                                else if (goalInstance is RitualPentagramInstance) {
                                    reach = 4f;
                                }
                            }
                            // Bots get one extra unit of squared reach, capped at the outer limit.
                            // A combination lock's 2 becomes 3, and a pentagram's 4 stays 4.
                            if (__instance.IsBot) {
                                reach = Math.Min(reach + 1f, maxReach);
                            }
                            // Facing test on the horizontal plane: a dot product above 0.5 means
                            // the target is within about 60 degrees of straight ahead. For
                            // example, at a squared distance of 1.8 a Special passes (1.8 < 2)
                            // while a default object fails (1.5).
                            if (sqrMagnitude < reach && Vector2.Dot(GameMath.XZ(__instance.transform.forward), GameMath.XZ(singleBestFit.transform.position - __instance.transform.position).normalized) > 0.5f) {
                                __result = singleBestFit;
                                return false;
                            }
                        }
                    }
                }
            }
            else if (__instance.Data.IsGhostAndIdle) {
                // A ghost gets the game's own target check.
                return true;
            }
            // Every other case, including being out of range or facing away, reports no target and
            // skips the game's method.
            __result = null;
            return false;
        }
    }
}
