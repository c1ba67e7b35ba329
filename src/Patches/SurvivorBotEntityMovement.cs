/*
 * Replaces how the game's bots move and decide, using Harmony prefixes that take over the game's
 * own survivor bot methods. GetNextBotPath picks each bot's next path in a fixed order: rescue a
 * caught teammate, fight or flee the creature, go for finale keys, then head for the nearest clue
 * or decoy as a group, where the group leader walks to the goal and the others follow. The static
 * CreatureSeen flag is shared by all bots, so one bot spotting the creature sends every nearby bot
 * into flight. Clue knowledge lives in Splits groups, where Contextualize and Remember keep other
 * groups off goals already claimed. SurvivorData_CurrentMonsterVisibility and Interact adjust what
 * bots can see and what they may use.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using Logic.Mode;
using Milkstone.GameUtils.Mode;
using Pathfinding;
using UnityEngine;

namespace Competitive.Patches
{
    public static class SurvivorBotEntityMovement
    {
        /// <summary>
        /// Shared by every bot. It is set when any non-ghost bot detects the creature, and cleared
        /// in GetNextBotPath once no bot is within 20 units of it.
        /// </summary>
        public static bool CreatureSeen = false;

        /// <summary>
        /// Starts the Investigator.Pathfinding coroutine on the bot's own movement component. It
        /// then returns false, which makes Harmony skip the game's original path logic.
        /// </summary>
        public static bool SurvivorPathLogic(global::SurvivorBotEntityMovement __instance)
        {
            __instance.StartCoroutine(Investigator.Pathfinding(__instance));
            return false;
        }

        /// <summary>
        /// Changes the monster visibility the game reports for bots. Human players always get the
        /// original value, because the prefix returns true for them.
        /// </summary>
        public static bool SurvivorData_CurrentMonsterVisibility(global::SurvivorData __instance, ref float __result)
        {
            if (!__instance.Controller.IsBot)
                return true;
            // This applies only to the bot chosen as AI.Tracker. When the creature is closer than
            // 16 units and is neither losing endurance nor flashed, the tracker reports zero
            // visibility. That keeps the visibility > 0 flee test in GetNextBotPath from firing
            // while the tracker closes in to stun it.
            if (__instance.Controller == AI.Tracker 
                && !global::StageScript.Instance.Monster.Data.IsLosingEndurance
                && !global::StageScript.Instance.Monster.Data.IsFlashed 
                && Vector3.Distance(__instance.Controller.transform.position, global::StageScript.Instance.Monster.transform.position) < 16f)
            {
                // __result becomes the reported value. Returning false keeps the original getter
                // from replacing it.
                __result = 0f;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Decides whether a bot may use the object in front of it, and always skips the original
        /// method. The result is written to __result.
        /// </summary>
        public static bool Interact(global::SurvivorBotEntityMovement __instance, ref bool __result)
        {
            // With nothing in front of it, the bot has nothing to use.
            if (__instance.Controller.Body.InteractableObject == null)
            {
                __result = false;
                return false;
            }
            if (__instance.Controller.Body.InteractableObject != null)
            {
                // In the finale, several bots can end up on the same key. This branch refuses an
                // object that another bot has already claimed.
                if (global::StageScript.Instance.IsFinale)
                {
                    // targetGoal is a private field of the game's bot movement class. It is read
                    // by reflection for every other bot to learn what each one is heading for.
                    var interacting = new List<GameObject>();
                    var targetGoalField = typeof(global::SurvivorBotEntityMovement).GetField("targetGoal",
                        BindingFlags.NonPublic | BindingFlags.Instance);
                    
                    // Only other bots count here. A human player's target is never checked.
                    foreach (var survivor in global::StageScript.Instance.Survivors)
                    {
                        if (!survivor.IsBot) continue;
                        if (survivor == __instance.Controller) continue;
                        var otherTarget = (GameObject)targetGoalField.GetValue(survivor.Movement);
                        if (otherTarget == null) continue;
                        // If another bot's target is this same object, that object goes into the
                        // list and the interaction below is refused.
                        if (__instance.Controller.Body.InteractableObject == otherTarget)
                            interacting.Add(otherTarget);
                        // Bots that are not opening a finale key are skipped past the key check.
                        // Their target was already compared above.
                        if (survivor.Data.FinaleKeyBeingOpened == null) continue;
                        if (__instance.Controller.Body.InteractableObject == survivor.Data.FinaleKeyBeingOpened.gameObject)
                            interacting.Add(survivor.Data.FinaleKeyBeingOpened.gameObject);
                    }
                    // Any match means another bot holds this object, so the answer is false. With
                    // no match the bot may interact.
                    if (interacting.Contains(__instance.Controller.Body.InteractableObject))
                    {
                        __result = false;
                        return false;
                    }
                    __result = true;
                    return false;
                }
                // Outside the finale, any interactable object but a consumable is allowed;
                // consumables go through the rules below.
                if (__instance.Controller.Body.InteractableObject.GetComponent<PickableConsumible>() == null)
                {
                    __result = true;
                    return false;
                }
            }

            // Consumable pickups have three rules: the bot holds no consumable yet, no other
            // survivor is picking up the same item, and the bot does not currently see the
            // creature.
            if (__instance.Controller.Body.InteractableObject.GetComponent<PickableConsumible>() != null)
            {
                if (__instance.Controller.Data.CurrentConsumibleItem != null)
                {
                    __result = false;
                    return false;
                }

                // Starts true and turns false as soon as any other survivor is picking up the same
                // object. A survivor picking up its own object never blocks itself.
                var anyone = true;
                foreach (var survivor in global::StageScript.Instance.Survivors)
                {
                    if (survivor.Data.ConsumibleBeingPicked != null
                        && survivor.Data.ConsumibleBeingPicked.gameObject == __instance.Controller.Body.InteractableObject
                        && survivor != __instance.Controller)
                    {
                        anyone = false;
                    }
                }
                if (anyone != true)
                {
                    __result = false;
                    return false;
                }
                // Picking things up while the creature is in sight is refused, so the bot keeps
                // fleeing instead.
                if (__instance.Controller.Data.CurrentMonsterVisibility > 0f)
                {
                    __result = false;
                    return false;
                }
                __result = true;
                return false;
            }
            
            // Any other object that is not a consumable is never used by a bot.
            __result = false;
            return false;
        }

        /// <summary>
        /// Replaces the game's choice of the next bot path, as a Harmony prefix. It writes the path
        /// to __result and can also change the first two arguments of the call, the private sprint
        /// flag, the movement state and targetGoal. Each branch returns false once it has chosen,
        /// so the earlier checks take priority over the later ones.
        /// </summary>
        public static bool GetNextBotPath(object[] __args, global::SurvivorBotEntityMovement __instance, ref Path __result, ref bool ___sprint, ref global::SurvivorBotEntityMovement.SurvivorStates ___state, ref GameObject ___targetGoal)
        {
            // Outside the main stage state, the original method runs unchanged.
            if (global::StageScript.Instance.State != global::StageScript.StageState.Stage)
                return true;

            // The letters A to L logged with the bot's id mark how far the decision got, so a log
            // shows which branch a bot took.
            Competitive.Instance.LoggerInstance.Msg(__instance.Controller.Data.Definition.Id + " A");
            try
            {
                
                // The persistent game data type is looked up by name. The patch reaches it through
                // reflection, not a direct reference.
                var persistentDataType = AccessTools.TypeByName("Logic.Mode.WhiteNoisePersistentGameData");
                
                var networkLogicField = persistentDataType.GetField("networkLogic", BindingFlags.NonPublic | BindingFlags.Instance);
                
                // Builds GameManager.TryGetPersistentData for that type. After Invoke, the
                // method's output is read back from arguments[0].
                var tryGetPersistentData = typeof(GameManager).GetMethod("TryGetPersistentData").MakeGenericMethod(persistentDataType);
                
                var arguments = new object[1];
                tryGetPersistentData.Invoke(null, arguments);
                
                var persistentData = arguments[0];

                // Reads the private networkLogic field from the persistent data object it just
                // got.
                var networkLogic = (global::WhiteNoiseNetworkLogic)networkLogicField.GetValue(persistentData);
                
                // The shared AI state is reset the first time it is needed, when the investigator
                // list has not been built yet.
                if (AI.Investigators == null) AI.Reset();
                // Defaults for every branch: walk, and no second argument. Branches that need them
                // set sprint or a target.
                ___sprint = false;
                __args[1] = null;
                Competitive.Instance.LoggerInstance.Msg(__instance.Controller.Data.Definition.Id + " B");
                // Rescue comes first. While the creature pounces on a different survivor who still
                // has lives left, a living bot runs at the creature.
                if (global::StageScript.Instance.Monster.Data.State == global::MonsterData.MonsterStates.Pounce 
                    && global::StageScript.Instance.Monster.Data.CaughtSurvivor != __instance.Controller.Data &&
                    global::StageScript.Instance.Monster.Data.CaughtSurvivor.LivesLeft > 0 &&
                    !__instance.Controller.Data.IsGhost)
                {
                    var distance = Vector3.Distance(__instance.Controller.transform.position, global::StageScript.Instance.Monster.transform.position);
                    // Only bots within 32 units of the creature respond. Farther bots fall through
                    // to the checks below.
                    if (distance <= 32f)
                    {
                        ___sprint = true;
                        // Sprints straight at the creature's current position in Goal state. The
                        // path is a direct ABPath from the bot to the creature.
                        __args[0] = 1f;
                        __args[1] = global::StageScript.Instance.Monster.transform.position;
                        ___state = global::SurvivorBotEntityMovement.SurvivorStates.Goal;
                        __result = ABPath.Construct(
                            __instance.Controller.transform.position,
                            global::StageScript.Instance.Monster.transform.position, null);
                        return false;
                    }
                }
                Competitive.Instance.LoggerInstance.Msg(__instance.Controller.Data.Definition.Id + " C");
                // Before acting on CreatureSeen, this checks whether any bot is still within 20
                // units of the creature. If none is, the shared flag is cleared, so one distant
                // sighting does not keep all bots fleeing forever.
                if (CreatureSeen && !__instance.Controller.Data.IsGhost)
                {
                    var investigators = new List<global::SurvivorController>();
                    
                    foreach (var investigator in global::StageScript.Instance.Survivors)
                    {
                        if (!investigator.IsBot) continue;
                        var distance = Vector3.Distance(investigator.transform.position,
                            global::StageScript.Instance.Monster.transform.position);
                        if (distance < 20f)
                        {
                            investigators.Add(investigator);
                        }
                    }
                    if (investigators.Count == 0)
                    {
                        CreatureSeen = false;
                    }
                }
                Competitive.Instance.LoggerInstance.Msg(__instance.Controller.Data.Definition.Id + " D");
                // While the creature is marked as seen and is not busy catching or teleporting,
                // every living bot sprints. The tracker may attack and the others flee.
                if (CreatureSeen && !global::StageScript.Instance.Monster.Data.IsCatchingOrTeleporting && !__instance.Controller.Data.IsGhost)
                {
                    ___sprint = true;
                    // The tracker role is special: within 20 units it charges the creature if that
                    // can still stun it, and otherwise it flees.
                    if (__instance.Controller == AI.Tracker)
                    {
                        var distance = Vector3.Distance(__instance.Controller.transform.position,
                            global::StageScript.Instance.Monster.transform.position);
                        if (distance < 20f)
                        {
                            // Charging is allowed only when the creature is not already losing
                            // endurance, not flashed and not dizzy-immune. In any of those states
                            // the tracker runs away like the others.
                            if (!global::StageScript.Instance.Monster.Data.IsLosingEndurance && !global::StageScript.Instance.Monster.Data.IsFlashed 
                                && !global::StageScript.Instance.Monster.Data.HasDizzyImmunity)
                            {
                                // Zeroing this bot's own visibility keeps the flee test in the
                                // next section from firing for the tracker on its next request.
                                __instance.Controller.Data.CurrentMonsterVisibility = 0f;
                                // The tracker's first argument is 0.25, while fleeing uses 10 and
                                // other targets use 1.
                                __args[0] = 0.25f;
                                __args[1] = global::StageScript.Instance.Monster.transform.position;
                                ___state = global::SurvivorBotEntityMovement.SurvivorStates.Goal;
                                __result = ABPath.Construct(
                                    __instance.Controller.transform.position,
                                    global::StageScript.Instance.Monster.transform.position, null);
                                return false;
                            }
                            // Builds 100 flee paths away from the creature and keeps the one whose
                            // end point is farthest from it. For example, if the end points lie
                            // 12, 30 and 25 units away, the 30-unit path wins. Ties keep the
                            // earlier path, because the test is a strict greater-than.
                            FleePath bestYet = null;
                            for (var j = 0; j < 100; ++j)
                            {
                                FleePath run = null;

                                run = FleePath.Construct(__instance.Controller.transform.position,
                                    global::StageScript.Instance.Monster.transform.position,
                                    500000);

                                if (bestYet == null) bestYet = run;
                                if (Vector3.Distance(global::StageScript.Instance.Monster.transform.position, run.endPoint) >
                                    Vector3.Distance(global::StageScript.Instance.Monster.transform.position, bestYet.endPoint))
                                    bestYet = run;
                            }
                            // A flee path has no fixed target, so the second argument stays null.
                            // The state becomes Running.
                            __args[0] = 10f;
                            __args[1] = null;
                            ___state = global::SurvivorBotEntityMovement.SurvivorStates.Running;
                            __result = bestYet;
                            return false;
                        }
                    }
                    // Any bot, the tracker included once it decides not to charge, flees when it
                    // is within 20 units of the seen creature.
                    if (Vector3.Distance(__instance.Controller.transform.position,
                            global::StageScript.Instance.Monster.transform.position) < 20f)
                    {
                        FleePath bestYet = null;
                        for (var j = 0; j < 100; ++j)
                        {
                            FleePath run = null;

                            run = FleePath.Construct(__instance.Controller.transform.position,
                                global::StageScript.Instance.Monster.transform.position,
                                500000);

                            if (bestYet == null) bestYet = run;
                            if (Vector3.Distance(global::StageScript.Instance.Monster.transform.position, run.endPoint) >
                                Vector3.Distance(global::StageScript.Instance.Monster.transform.position, bestYet.endPoint))
                                bestYet = run;
                        }
                        __args[0] = 10f;
                        __args[1] = null;
                        ___state = global::SurvivorBotEntityMovement.SurvivorStates.Running;
                        __result = bestYet;
                        return false;
                    }
                }
                Competitive.Instance.LoggerInstance.Msg(__instance.Controller.Data.Definition.Id + " E");
                // Fresh detection. The bot sees the creature itself, or the creature is within 20
                // units and shows a visible sign such as losing endurance, being flashed, lit by a
                // flashlight or direct light, dizzy, or having a totem placed on it.
                if (__instance.Controller.Data.CurrentMonsterVisibility > 0f ||
                     global::StageScript.Instance.Monster.Data.IsLosingEndurance &&
                     Vector3.Distance(__instance.Controller.transform.position,
                         global::StageScript.Instance.Monster.transform.position) < 20f ||
                     global::StageScript.Instance.Monster.Data.IsFlashed && Vector3.Distance(
                         __instance.Controller.transform.position,
                         global::StageScript.Instance.Monster.transform.position) < 20f ||
                     global::StageScript.Instance.Monster.Data.FlashlightVisibility > 0f && Vector3.Distance(
                         __instance.Controller.transform.position, global::StageScript.Instance.Monster.transform.position) <
                     20f ||
                     global::StageScript.Instance.Monster.Data.IsDizzy && Vector3.Distance(
                         __instance.Controller.transform.position, global::StageScript.Instance.Monster.transform.position) <
                     20f ||
                     global::StageScript.Instance.Monster.Data.UnderDirectLight && Vector3.Distance(
                         __instance.Controller.transform.position, global::StageScript.Instance.Monster.transform.position) <
                     20f ||
                     global::StageScript.Instance.Monster.Data.TotemBeingPlaced && Vector3.Distance(
                         __instance.Controller.transform.position, global::StageScript.Instance.Monster.transform.position) <
                     20f)
                {
                    // Sends a quick chat from this bot only on the first detection while no
                    // sighting is active. Bots that detect it later, while the flag is still set,
                    // stay silent.
                    if (!CreatureSeen && __instance.Controller.Data.IsAlive)
                    {
                        global::StageScript.Instance.QuickChatReceived(__instance.Controller.PlayerSlot, 1, 0);
                    }
                    // Ghost bots raise no shared alarm and do not flee. They go on to the goal
                    // logic below.
                    if (!__instance.Controller.Data.IsGhost)
                    {
                        CreatureSeen = true;
                        FleePath bestYet = null;
                        for (var i = 0; i < 100; ++i)
                        {
                            FleePath run = null;

                            run = FleePath.Construct(__instance.Controller.transform.position,
                                global::StageScript.Instance.Monster.transform.position,
                                500000);

                            if (bestYet == null) bestYet = run;
                            if (Vector3.Distance(global::StageScript.Instance.Monster.transform.position, run.endPoint) >
                                Vector3.Distance(global::StageScript.Instance.Monster.transform.position, bestYet.endPoint))
                                bestYet = run;
                        }

                        ___sprint = true;
                        __args[0] = 10f;
                        __args[1] = null;
                        ___state = global::SurvivorBotEntityMovement.SurvivorStates.Running;
                        __result = bestYet;
                        return false;
                    }
                }
                Competitive.Instance.LoggerInstance.Msg(__instance.Controller.Data.Definition.Id + " F");
                var targetGoalField = typeof(global::SurvivorBotEntityMovement).GetField("targetGoal",
                    BindingFlags.NonPublic | BindingFlags.Instance);
                
                // In the finale, living bots go back to the game's own logic. Ghost bots are
                // steered to finale keys.
                if (global::StageScript.Instance.IsFinale)
                {
                    if (__instance.Controller.Data.IsGhost == false) return true;
                    // Collects every other bot's current target. Two ghosts then never head for
                    // the same key.
                    var interacting = new List<GameObject>();
                    foreach (var survivor in global::StageScript.Instance.Survivors)
                    {
                        if (!survivor.IsBot) continue;
                        if (survivor == __instance.Controller) continue;
                        var otherTarget = (GameObject)targetGoalField.GetValue(survivor.Movement);
                        if (otherTarget == null) continue;
                        interacting.Add(otherTarget);
                    }
                    // Goes to the first key in list order that exists, is not picked up and is not
                    // already targeted. If none qualifies, the code falls through to the group
                    // goal logic.
                    foreach (var key in global::StageScript.Instance.FinaleKeys)
                    {
                        if (key == null) continue;
                        if (key.IsPicked) continue;
                        if (interacting.Contains(key.gameObject)) continue;
                        var gameObject = key.gameObject;
                        
                        // GoalProcess state together with targetGoal on the key makes the bot work
                        // on that object when it arrives.
                        __args[0] = 1f;
                        __args[1] = gameObject.transform.position;
                        ___state = global::SurvivorBotEntityMovement.SurvivorStates.GoalProcess;
                        ___targetGoal = gameObject;
                        __result = ABPath.Construct(
                            __instance.Controller.transform.position,
                            gameObject.transform.position, null);
                        return false;
                    }
                }
                
                Competitive.Instance.LoggerInstance.Msg(__instance.Controller.Data.Definition.Id + " G");
                // Finds the group this bot belongs to. The loop stops at the first group that
                // lists it.
                Splits.Split currentSplit = null;
                foreach (var split in Splits.Groups)
                {
                    Competitive.Instance.LoggerInstance.Msg(split.Investigators.Count);
                    if (split.Investigators.Contains(__instance.Controller))
                    {
                        Competitive.Instance.LoggerInstance.Msg("Found our split!");
                        currentSplit = split;
                    }

                    if (currentSplit != null)
                    {
                        break;
                    }
                }
                
                Competitive.Instance.LoggerInstance.Msg($"current split == null ? {currentSplit == null}");

                // Nearest-goal search. currentGoalDistance starts at float.MaxValue, so the first
                // goal that qualifies always wins the first comparison.
                GameObject currentGoal = null;
                var currentGoalDistance = float.MaxValue;
                // contextualized and remembered record whether any group already knows the chosen
                // goal. They decide the chat messages and the bookkeeping further down.
                var contextualized = false;
                var remembered = false;
                var compassUsed = false;
                Competitive.Instance.LoggerInstance.Msg(__instance.Controller.Data.Definition.Id + " H");
                // Skips null and cleared goals. It also skips lock switches not yet unlocked, lock
                // buttons not yet cleared and ritual pentagrams that are still interactable, so
                // bots only head for goals in those states.
                foreach (var goal in global::StageScript.Instance.Goals)
                {
                    if (goal == null) continue;
                    
                    if (goal.IsCleared) continue;

                    var lockSwitch = goal as CombinationLockInstance;
                    var lockButton = goal as CombinationLockButtonInstance;
                    var ritual = goal as RitualPentagramInstance;

                    if (lockSwitch != null && !lockSwitch.Unlocked) continue;
                    if (lockButton != null && !lockButton.IsCleared) continue;
                    if (ritual != null && ritual.IsInteractable) continue;
                    
                    // Another group is busy with a goal if it has remembered it. The goal is
                    // skipped unless this bot is already within 20 units of it, and a nearby goal
                    // stays a candidate whoever claimed it.
                    var doingAnother = false;
                    foreach (var split in Splits.Groups)
                    {
                        if (split == currentSplit) continue;
                        if (!split.IsRemembered(goal.gameObject)) continue;
                        if (Vector3.Distance(__instance.Controller.transform.position, goal.gameObject.transform.position) <= 20f) continue;
                        doingAnother = true;
                    }
                    if (doingAnother) continue;
                    
                    
                    
                    // Keeps the closest goal that passed the filters. Distances are straight-line,
                    // not path length.
                    if (Vector3.Distance(__instance.Controller.transform.position, goal.gameObject.transform.position) < currentGoalDistance)
                    {
                        currentGoal = goal.gameObject;
                        currentGoalDistance = Vector3.Distance(__instance.Controller.transform.position,
                            goal.gameObject.transform.position);
                    }
                }
                
                Competitive.Instance.LoggerInstance.Msg(__instance.Controller.Data.Definition.Id + " I");
                // Decoys take part in the same nearest search and replace the goal whenever one is
                // closer. No group check applies to them.
                foreach (var special in global::StageScript.Instance.Specials)
                {
                    if (special == null) continue;

                    if (!(special is Decoy decoy)) continue;

                    if (Vector3.Distance(__instance.Controller.transform.position, decoy.gameObject.transform.position) < currentGoalDistance)
                    {
                        currentGoal = decoy.gameObject;
                        currentGoalDistance = Vector3.Distance(__instance.Controller.transform.position,
                            decoy.gameObject.transform.position);
                    }
                }
                
                Competitive.Instance.LoggerInstance.Msg(__instance.Controller.Data.Definition.Id + " J");
                // Nothing else in this block runs when no goal or decoy was found. The bot then
                // goes straight to the leader and follower movement.
                if (currentGoal != null)
                {
                    Competitive.Instance.LoggerInstance.Msg("Checking splits?");
                    // A goal counts as contextualized or remembered if any group, this one
                    // included, has already marked it.
                    if (Splits.Groups != null)
                        foreach (var split in Splits.Groups)
                        {
                            if (split == null) continue;
                            if (split.IsContextualized(currentGoal)) contextualized = true;
                            if (split.IsRemembered(currentGoal)) remembered = true;
                        }

                    // Within 20 units the bot has found the clue itself. It shares the whole clue
                    // family with its group and announces it if no group had done so yet.
                    if (Vector3.Distance(__instance.Controller.transform.position,
                            currentGoal.transform.position) < 20f)
                    {
                        Competitive.Instance.LoggerInstance.Msg("Close to clue?");
                        var book = currentGoal.GetComponent<BookInstance>();
                        var lockButton = currentGoal.GetComponent<CombinationLockButtonInstance>();
                        var lockSwitch = currentGoal.GetComponent<CombinationLockInstance>();
                        var egg = currentGoal.GetComponent<EggInstance>();
                        var ritualItem = currentGoal.GetComponent<RitualItemInstance>();
                        var ritual = currentGoal.GetComponent<RitualPentagramInstance>();
                        var tape = currentGoal.GetComponent<TapeInstance>();

                        // Finding one book marks every book on the stage as known and remembered
                        // for this group. The lock and ritual families below work the same way.
                        if (book != null)
                        {
                            foreach (var goal in global::StageScript.Instance.Goals)
                            {
                                if (goal == null) continue;
                                if (goal is BookInstance)
                                {
                                    currentSplit.Contextualize(goal.gameObject);
                                    currentSplit.Remember(goal.gameObject);
                                }
                            }

                            // The contextual chat goes out only when no group had contextualized
                            // the goal before. Other groups or later bots arriving at a known clue
                            // stay silent.
                            if (!contextualized)
                            {
                                global::StageScript.Instance.ContextualChatReceived(__instance.Controller.PlayerSlot, 7, 0, 0, 0);
                            }
                        }
                        
                        if (lockButton != null || lockSwitch != null)
                        {
                            foreach (var goal in global::StageScript.Instance.Goals)
                            {
                                if (goal == null) continue;
                                if (goal is CombinationLockButtonInstance || goal is CombinationLockInstance)
                                {
                                    currentSplit.Contextualize(goal.gameObject);
                                    currentSplit.Remember(goal.gameObject);
                                }
                            }

                            if (!contextualized)
                            {
                                global::StageScript.Instance.ContextualChatReceived(__instance.Controller.PlayerSlot, 7, 0, 0, 0);
                            }
                        }

                        // Eggs and tapes have no family to share. Only the found object itself is
                        // marked, by the two lines after these checks.
                        if (egg != null)
                        {
                            if (!contextualized)
                            {
                                global::StageScript.Instance.ContextualChatReceived(__instance.Controller.PlayerSlot, 7, 0, 0, 0);
                            }
                        }
                        
                        if (ritualItem != null || ritual != null)
                        {
                            foreach (var goal in global::StageScript.Instance.Goals)
                            {
                                if (goal == null) continue;
                                if (goal is RitualItemInstance || goal is RitualPentagramInstance)
                                {
                                    currentSplit.Contextualize(goal.gameObject);
                                    currentSplit.Remember(goal.gameObject);
                                }
                            }

                            if (!contextualized)
                            {
                                global::StageScript.Instance.ContextualChatReceived(__instance.Controller.PlayerSlot, 7, 0, 0, 0);
                            }
                        }
                        
                        if (tape != null)
                        {
                            if (!contextualized)
                            {
                                global::StageScript.Instance.ContextualChatReceived(__instance.Controller.PlayerSlot, 7, 0, 0, 0);
                            }
                        }

                        // Marks the chosen object itself, which covers eggs, tapes and decoys that
                        // the family loops miss.
                        if (!contextualized) currentSplit.Contextualize(currentGoal);
                        if (!remembered) currentSplit.Remember(currentGoal);
                        
                        // The group takes the new goal only if its current one is not a decoy and
                        // is either not a game goal or already cleared. For example, a group on an
                        // uncleared book keeps it, a group on a cleared book switches, and a group
                        // with no goal at all takes this one, because both lookups return null.
                        var previousDecoy = currentSplit.CurrentGoal?.GetComponent<Special>() as Decoy;
                        var previousGoal = currentSplit.CurrentGoal?.GetComponent<GoalInstance>();
                        if (previousDecoy == null && (previousGoal == null || (previousGoal != null && previousGoal.IsCleared)))
                        {
                            currentSplit.CurrentGoal = currentGoal;
                        }

                    }
                    else
                    {
                        Competitive.Instance.LoggerInstance.Msg("Using compass?");
                        Competitive.Instance.LoggerInstance.Msg($"currentGoal == null ? {currentGoal == null}");
                        // From farther away, a bot able to use the compass remembers the clue
                        // family without contextualizing it. The find is not announced, and a
                        // later arrival can still trigger the chat.
                        if (__instance.Controller.Data.CanUseCompass)
                        {
                            // The compass counts as used only when no group had already remembered
                            // the goal. Knowledge the group already has costs no charge.
                            if (!remembered) compassUsed = true;
                            var book = currentGoal.GetComponent<BookInstance>();
                            var lockButton = currentGoal.GetComponent<CombinationLockButtonInstance>();
                            var lockSwitch = currentGoal.GetComponent<CombinationLockInstance>();
                            var egg = currentGoal.GetComponent<EggInstance>();
                            var ritualItem = currentGoal.GetComponent<RitualItemInstance>();
                            var ritual = currentGoal.GetComponent<RitualPentagramInstance>();
                            var tape = currentGoal.GetComponent<TapeInstance>();
                            Competitive.Instance.LoggerInstance.Msg("Checked all components.");
                            if (book != null)
                            {
                                Competitive.Instance.LoggerInstance.Msg("We got a fucking book.");
                                foreach (var goal in global::StageScript.Instance.Goals)
                                {
                                    if (goal == null) continue;
                                    if (goal is BookInstance)
                                    {
                                        currentSplit.Remember(goal.gameObject);
                                    }
                                }
                            }
                        
                            if (lockButton != null || lockSwitch != null)
                            {
                                Competitive.Instance.LoggerInstance.Msg("We got a fucking chest.");
                                foreach (var goal in global::StageScript.Instance.Goals)
                                {
                                    if (goal == null) continue;
                                    if (goal is CombinationLockButtonInstance || goal is CombinationLockInstance)
                                    {
                                        currentSplit.Remember(goal.gameObject);
                                    }
                                }
                            }
                        
                            if (ritualItem != null || ritual != null)
                            {
                                Competitive.Instance.LoggerInstance.Msg("We got a fucking ritual.");
                                foreach (var goal in global::StageScript.Instance.Goals)
                                {
                                    if (goal == null) continue;
                                    if (goal is RitualItemInstance || goal is RitualPentagramInstance)
                                    {
                                        currentSplit.Remember(goal.gameObject);
                                    }
                                }
                            }
                        
                            // Eggs and tapes are remembered one at a time, since they have no
                            // family.
                            if (egg != null || tape != null)
                            {
                                Competitive.Instance.LoggerInstance.Msg("We got a fucking smth.");
                                currentSplit.Remember(currentGoal);
                            }
                        
                            Competitive.Instance.LoggerInstance.Msg("Better remember that shit.");
                            if (!remembered) currentSplit.Remember(currentGoal);
                            Competitive.Instance.LoggerInstance.Msg("Best bet we remember that shit.");
                            
                            
                            var previousDecoy = currentSplit.CurrentGoal?.GetComponent<Special>() as Decoy;
                            var previousGoal = currentSplit.CurrentGoal?.GetComponent<GoalInstance>();
                            
                            Competitive.Instance.LoggerInstance.Msg("Checked the decoy and goal instances.");
                            // Same goal-replacement rule as the close-range branch. UsedCompass is
                            // called only when this actually gives the group a new goal, so a bot
                            // that already has a goal keeps its compass.
                            if (previousDecoy == null && (previousGoal == null || (previousGoal != null && previousGoal.IsCleared)))
                            {
                                Competitive.Instance.LoggerInstance.Msg("Goal assignment therapy.");
                                currentSplit.CurrentGoal = currentGoal;
                                if (compassUsed) __instance.Controller.UsedCompass();
                            }
                        }
                    }
                }
                

                Competitive.Instance.LoggerInstance.Msg(__instance.Controller.Data.Definition.Id + " K");
                Competitive.Instance.LoggerInstance.Msg($"CurrentSplit == null ? {currentSplit == null}");
                // Only the group leader decides where the group goes. Every other member follows
                // below.
                if (currentSplit.Leader != null && __instance.Controller == currentSplit.Leader)
                {
                    if (currentSplit.CurrentGoal != null)
                    {
                        Competitive.Instance.LoggerInstance.Msg("There is a current splitting goal for the leader.");
                        // A ghost leader within 20 units of the group goal shouts, when it is able
                        // to, before it keeps moving to the goal.
                        if (Vector3.Distance(__instance.Controller.transform.position,
                                currentSplit.CurrentGoal.transform.position) < 20f &&
                            __instance.Controller.Data.IsGhost &&
                            __instance.Controller.Data.CanShout) __instance.Controller.Shout();
                        // The leader paths to the group goal in GoalProcess state with targetGoal
                        // set. That way it works on the goal once it arrives.
                        __args[0] = 10f;
                        __args[1] = currentSplit.CurrentGoal.transform.position;
                        ___state = global::SurvivorBotEntityMovement.SurvivorStates.GoalProcess;
                        ___targetGoal = currentSplit.CurrentGoal;
                        __result = ABPath.Construct(
                            __instance.Controller.transform.position,
                            currentSplit.CurrentGoal.transform.position, null);
                        return false;
                    }

                    Competitive.Instance.LoggerInstance.Msg("There is no current splitting goal for the leader.");
                    // With no group goal, the leader wanders. A random path supplies only an end
                    // point, and a direct ABPath is then built to it.
                    var randomPath = RandomPath.Construct(__instance.Controller.transform.position, 50000);
                    __args[0] = 10f;
                    __args[1] = randomPath.endPoint;
                    ___state = global::SurvivorBotEntityMovement.SurvivorStates.RandomDirection;
                    __result = ABPath.Construct(__instance.Controller.transform.position,
                        randomPath.endPoint, null);
                    return false;
                }

                Competitive.Instance.LoggerInstance.Msg(__instance.Controller.Data.Definition.Id + " L");
                Competitive.Instance.LoggerInstance.Msg("The current survivor is not a leader.");
                {
                    // Each follower paths toward the next member in the group list, wrapping at
                    // the end. With three members, the one at index 2 follows index (2 + 1) % 3 =
                    // 0. The chain leads back to the list's first member, and a follower sprints
                    // when that member is more than 10 units away.
                    __args[0] = 1f;
                    __args[1] = currentSplit.Investigators[(currentSplit.Investigators.IndexOf(__instance.Controller) + 1) % currentSplit.Investigators.Count].transform.position;
                    ___state = global::SurvivorBotEntityMovement.SurvivorStates.FollowLeader;
                    ___sprint = Vector3.Distance(__instance.Controller.transform.position, currentSplit.Investigators[(currentSplit.Investigators.IndexOf(__instance.Controller) + 1) % currentSplit.Investigators.Count].transform.position) > 10f;
                    __result = ABPath.Construct(
                        __instance.Controller.transform.position,
                        currentSplit.Investigators[(currentSplit.Investigators.IndexOf(__instance.Controller) + 1) % currentSplit.Investigators.Count].transform.position, null);
                    return false;
                }
            }
            catch (Exception e)
            {
                // Any failure inside the decision is logged, and the call returns true so that the
                // game's original path logic runs instead.
                Competitive.Instance.LoggerInstance.Error(e);
                return true;
            }
        }
    }
}
