/*
 * Ranked replacement for the per-frame update of one lobby preview slot. It walks the network
 * player list to find the player belonging to this slot's team and index, and falls back to
 * players with no team yet. It then reads that player's clothing and flashlight through the
 * reflection helpers. The name label and spotlight follow the assignment every frame. The 3D model
 * is destroyed and rebuilt only when the assignment, clothing or flashlight differs from what the
 * slot last showed. Those last-shown values live in the injected private fields so the next frame
 * can compare.
 */
using System;
using Competitive.Reflections;
using Milkstone.Game;
using Milkstone.Utils;
using UnityEngine;
using UnityEngine.Networking;

namespace Competitive.Patches
{
    public static class LobbyPlayerPreview
    {
        /// <summary>
        /// Private fields of the preview component are injected by reference through the
        /// three-underscore names, so writes here persist on the instance. Outside ranked play the
        /// original Update runs instead.
        /// </summary>
        public static bool Update(
            ref GameObject ___detailsTargetTransform, ref int ___index,
            ref ClothingDefinition ___lastClothing, ref global::FlashlightDefinition ___lastFlashlight,
            ref UILabel ___lobbyPlayerDetailsLabel, ref UILabel ___lobbyPlayerNameLabel,
            ref GameObject ___nameTargetTransform, ref GameObject ___placeholder,
            ref GameObject ___previewInstance, ref GameObject ___spotLight,
            ref Teams ___team, ref bool ___wasAssigned, object __instance)
        {
            if (!Localizer.Competitive) return true;

            object target = null;
            // idx counts the players on this slot's team already passed, so the slot with ___index
            // n takes the (n+1)th teamed player in list order.
            int idx = 0;

            bool wasAssigned = false;
            bool monsterSelected = false;

            bool localIsSurvivor = false;

            if (global::MilkNetworkManager.singleton != null)
            {
                foreach (MilkNetworkPlayerBehaviour player in global::MilkNetworkManager.singleton.PlayerList)
                {
                    if (player == null) continue;
                    object playerBehaviour = player.GetComponent(Reflections.WhiteNoiseNetworkPlayerBehaviour.whiteNoiseNetworkPlayerBehaviourType);

                    // Players who have not picked a team are skipped in this first pass and
                    // handled by the fallback below.
                    if (Reflections.WhiteNoiseNetworkPlayerBehaviour.selectedTeam(playerBehaviour) == null) continue;

                    // Once a target is found the scan continues, so monsterSelected and the local
                    // player's team are still gathered from every player.
                    if (!wasAssigned && Reflections.WhiteNoiseNetworkPlayerBehaviour.selectedTeam(playerBehaviour) == ___team)
                    {
                        if (idx == ___index)
                        {
                            target = playerBehaviour;
                            wasAssigned = true;
                        }
                        else
                        {
                            ++idx;
                        }
                    }

                    if (Reflections.WhiteNoiseNetworkPlayerBehaviour.selectedTeam(playerBehaviour) == Teams.MONSTER)
                    {
                        monsterSelected = true;
                    }

                    // localIsSurvivor ends true only when the local player has joined the survivor
                    // team; a null team leaves it false.
                    if (((NetworkBehaviour)playerBehaviour).isLocalPlayer)
                    {
                        localIsSurvivor = Reflections.WhiteNoiseNetworkPlayerBehaviour.selectedTeam(playerBehaviour) != null
                            && Reflections.WhiteNoiseNetworkPlayerBehaviour.selectedTeam(playerBehaviour) == Teams.SURVIVOR;
                    }
                }

                // Fallback: no teamed player matched this slot, so the slot is filled from players
                // without a team.
                if (!wasAssigned)
                {
                    bool autoSetHunterOnly = false;
                    if (!autoSetHunterOnly || ___team != Teams.MONSTER)
                    {
                        int idxCheck = idx;

                        // idxCheck starts past the teamed players on this side, plus one when any
                        // player holds the monster team, and the test below subtracts one again.
                        // Example: 2 teamed survivors, a monster taken and ___index 2 give
                        // idxCheck 3, so the first teamless player matches (3 − 1 = 2). Without a
                        // monster the second teamless player matches instead.
                        if (!autoSetHunterOnly)
                            idxCheck += monsterSelected ? 1 : 0;

                        // No team, just the spot
                        foreach (MilkNetworkPlayerBehaviour player in global::MilkNetworkManager.singleton.PlayerList)
                        {
                            if (player == null) continue;
                            object playerBehaviour = player.GetComponent(Reflections.WhiteNoiseNetworkPlayerBehaviour.whiteNoiseNetworkPlayerBehaviourType);

                            if (Reflections.WhiteNoiseNetworkPlayerBehaviour.selectedTeam(playerBehaviour) == null)
                            {
                                // Preview the monster on the hunter spot
                                if (___team == Teams.MONSTER)
                                {
                                    // The monster slot takes the first teamless player in list
                                    // order, with no index check.
                                    target = playerBehaviour;
                                    wasAssigned = true;
                                    break;
                                }

                                if (idxCheck - (autoSetHunterOnly ? 0 : 1) == ___index)
                                {
                                    target = playerBehaviour;
                                    wasAssigned = true;
                                    break;
                                }

                                ++idxCheck;
                            }
                        }
                    }
                }
            }

            ClothingDefinition targetClothing = null;
            if (target != null)
            {
                // A remote player shown on the monster slot gets no clothing, so the random
                // monster preview is used for them. Every other case reads the player's selected
                // clothing.
                if (!((NetworkBehaviour)target).isLocalPlayer && ___team == Teams.MONSTER)
                {
                    targetClothing = null;
                }
                else if (___team == Teams.SURVIVOR && !localIsSurvivor)
                {
                    targetClothing = Reflections.WhiteNoiseNetworkPlayerBehaviour.selectedClothing(target);
                }
                else
                {
                    targetClothing = Reflections.WhiteNoiseNetworkPlayerBehaviour.selectedClothing(target);
                }
            }

            // The flashlight definition and skin index are read from the target whenever one was
            // found; skin 0 is used otherwise.
            global::FlashlightDefinition targetFlashlight = null;
            int targetFlashlightSkin = 0;

            if (target != null)
            {
                if (___team == Teams.SURVIVOR && !localIsSurvivor)
                {
                    targetFlashlight = Reflections.WhiteNoiseNetworkPlayerBehaviour.selectedFlashlight(target);
                    targetFlashlightSkin = Reflections.WhiteNoiseNetworkPlayerBehaviour.selectedFlashlightSkin(target);
                }
                else
                {
                    targetFlashlight = Reflections.WhiteNoiseNetworkPlayerBehaviour.selectedFlashlight(target);
                    targetFlashlightSkin = Reflections.WhiteNoiseNetworkPlayerBehaviour.selectedFlashlightSkin(target);
                }
            }

            IGamer targetGamer = null;

            if (wasAssigned)
            {
                // target came from GetComponent on a PlayerList entry, so the
                // MilkNetworkPlayerBehaviour sits on the same object and supplies the gamer.
                targetGamer = ((Component)target).GetComponent<MilkNetworkPlayerBehaviour>().Gamer;
            }

            // Name
            if (wasAssigned && targetGamer != null)
            {
                ___lobbyPlayerNameLabel.alpha = 1;
                ___lobbyPlayerNameLabel.text = targetGamer.Gamertag;

                if (___spotLight != null)
                {
                    ___spotLight.SetActive(true);
                }
            }
            else
            {
                // Empty slot: the name is hidden and the spotlight, which may be null, is switched
                // off.
                ___lobbyPlayerNameLabel.alpha = 0;

                if (___spotLight != null)
                {
                    ___spotLight.SetActive(false);
                }
            }

            // Preview
            if (wasAssigned != ___wasAssigned || ___lastClothing != targetClothing || ___lastFlashlight != targetFlashlight)
            {
                // Recording what is shown means the model is rebuilt only when the assignment,
                // clothing or flashlight changes, not every frame.
                ___lastClothing = targetClothing;
                ___lastFlashlight = targetFlashlight;

                if (___previewInstance != null)
                {
                    // The old model is destroyed before any replacement is built, so a slot that
                    // lost its player ends with no model.
                    UnityEngine.Object.Destroy(___previewInstance.gameObject);
                }

                ___lobbyPlayerDetailsLabel.text = string.Empty;

                if (wasAssigned)
                {
                    GameObject prefab;

                    // Chosen clothing supplies its own prefab. Without clothing, a random preview
                    // is loaded by team, and any team other than survivor takes the monster one.
                    if (___lastClothing != null)
                    {
                        prefab = CharacterManager.LoadClothingResources(___lastClothing).Prefab;
                    }
                    else
                    {
                        prefab = Resources.Load<GameObject>((___team != Teams.SURVIVOR) ? "Characters/RandomMonsterPreview" : "Characters/RandomSurvivorPreview");
                    }

                    // The model is spawned at the placeholder's position and rotation and parented
                    // to this preview object.
                    ___previewInstance = UnityEngine.Object.Instantiate(prefab, ___placeholder.transform.position, ___placeholder.transform.rotation);
                    ___previewInstance.transform.parent = ((Component)__instance).transform;

                    if (targetClothing != null)
                    {
                        // Scale and label heights follow the character. For example, a Height of
                        // 1.7 puts the name at 1.88 and the details at 1.8.
                        CharacterDefinition character = CharacterManager.GetCharacter(targetClothing.CharacterId);
                        if (character != null)
                        {
                            Vector3 characterScale = character.Scale;
                            ___previewInstance.transform.localScale = characterScale;
                            ___nameTargetTransform.transform.localPosition = new Vector3(0, character.Height + 0.18f, 0);
                            ___detailsTargetTransform.transform.localPosition = new Vector3(0, character.Height + 0.1f, 0);

                            if (targetClothing.Team == Teams.SURVIVOR)
                            {
                                // UpdateDetails is private and reached through the reflection
                                // helper. The as casts pass null if the clothing or character is
                                // not the survivor subtype.
                                Reflections.LobbyPlayerPreview.UpdateDetails.Invoke(__instance, new object[] {
                                    targetClothing as SurvivorClothingDefinition, character as global::SurvivorDefinition, targetFlashlight
                                });
                            }
                        }
                    }
                    else
                    {
                        if (___team == Teams.MONSTER)
                        {
                            // The random monster preview gets a fixed scale and a name height of
                            // 2.15. A random survivor keeps the prefab's scale with the name at
                            // 1.9.
                            float playerHeight = 1.1428572f;

                            ___previewInstance.transform.localScale = new Vector3(playerHeight, playerHeight, playerHeight);
                            ___nameTargetTransform.transform.localPosition = new Vector3(0, 2.15f, 0);
                        }
                        else
                        {
                            ___nameTargetTransform.transform.localPosition = new Vector3(0, 1.9f, 0);
                        }
                    }

                    // Survivor dress-up steps: zero the look-at weights when that IK component is
                    // present, attach a flashlight under the hand root, and pose the model
                    // sitting.
                    if (___team == Teams.SURVIVOR && targetClothing != null)
                    {
                        Animator animator = ___previewInstance.GetComponentInChildren<Animator>();

                        object lookAtIK = animator.gameObject.GetComponent(Reflections.LookAtIK.lookAtIKType);
                        if (lookAtIK != null)
                            Reflections.LookAtIK.LookAtWeights(lookAtIK) = Vector3.zero;

                        GameObject flashlightContainer = CharacterBody.GetFlashlightRoot(___previewInstance, (global::SurvivorDefinition)CharacterManager.GetCharacter(targetClothing.CharacterId));
                        if (targetFlashlight != null)
                        {
                            FlashlightResources flashlightResources = CharacterManager.LoadFlashlightResources(targetFlashlight);
                            GameObject flashlightInstance = UnityEngine.Object.Instantiate(flashlightResources.Prefab);
                            flashlightInstance.transform.parent = flashlightContainer.transform;
                            flashlightInstance.transform.Reset();

                            FlashlightScript flashlightScript = flashlightInstance.GetComponent<FlashlightScript>();
                            // The stored skin index selects from the flashlight's color
                            // variations, so it must lie within that list.
                            flashlightScript.SetSkin(flashlightResources.ColorVariations[targetFlashlightSkin]);

                            animator.SetInteger(CharacterAnimation.ParamGripState, (int)flashlightScript.Grip);
                            // Grip state comes from the flashlight script, and layer 3 gets full
                            // weight; the random flashlight uses grip 0 instead.
                            animator.SetLayerWeight(3, 1);
                        }
                        else
                        {
                            GameObject randomFlashlightInstance = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Characters/RandomFlashlightPreview"));
                            randomFlashlightInstance.transform.parent = flashlightContainer.transform;
                            randomFlashlightInstance.transform.Reset();

                            animator.SetInteger(CharacterAnimation.ParamGripState, 0);
                            animator.SetLayerWeight(3, 1);
                        }

                        CharacterAnimation.Init();
                        animator.SetInteger(CharacterAnimation.ParamBodyState, (int)CharacterAnimation.BodyStates.Sitting);
                        ___previewInstance.GetComponentInChildren<CharacterAnimation>().SetDefaultAnimation(CharacterAnimation.BodyStates.Sitting);
                        // One one-second step applies the sitting state. A random advance of up to
                        // 1000 seconds then puts each preview at a different point in its
                        // animation.
                        animator.Update(1);
                        animator.Update(GameMath.Random.NextFloat(1000.0f));
                    }

                    // Assets left without references by the destroyed model are released after
                    // each rebuild.
                    Resources.UnloadUnusedAssets();
                }
            }

            // A survivor's details label is refreshed every frame, not only when the model is
            // rebuilt.
            if (wasAssigned && targetClothing != null && targetClothing.Team == Teams.SURVIVOR)
            {
                Reflections.LobbyPlayerPreview.UpdateDetailsLabel.Invoke(__instance, new object[] {});
            }

            // Stored last so the next frame's change test compares against this frame's
            // assignment.
            ___wasAssigned = wasAssigned;

            return false;
        }
    }
}
