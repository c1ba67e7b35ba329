/*
 * Drives the computer-controlled survivors through a shared state machine. Reset builds the bot
 * groups and the claim lists that run alongside them. Coordinator reads the monster and each bot,
 * then writes a new state and a stop request. A Pathfinding coroutine per bot checks that state
 * every frame and runs the matching movement loop. Both sides reach the game's private movement
 * fields through Harmony field references. Groups, per-group alert flags, per-group explorer
 * counts and per-slot goal or key claims are static lists indexed by group and member position, so
 * they must keep the same shape as Investigators. Goal and key searches skip anything already
 * claimed, which spreads bots over different targets.
 */
using BepInEx;
using HarmonyLib;
using Milkstone.GameUtils.Mode;
using Milkstone.Logic.Buffs;
using Milkstone.Utils;
using Pathfinding;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Competitive
{
    public static class AI
    {
        /// <summary>
        /// Each FieldRef returns a reference to a private field of the game's movement classes, so
        /// a call such as state(m) = value writes straight into that instance; Coordinator and the
        /// coroutine exchange state and stop requests through these fields.
        /// </summary>
        private static readonly AccessTools.FieldRef<BotEntityMovement, Path> currentPath = AccessTools.FieldRefAccess<BotEntityMovement, Path>("currentPath");
        private static readonly AccessTools.FieldRef<BotEntityMovement, Path> lastAssignedPath = AccessTools.FieldRefAccess<BotEntityMovement, Path>("lastAssignedPath");
        private static readonly AccessTools.FieldRef<BotEntityMovement, Seeker> seeker = AccessTools.FieldRefAccess<BotEntityMovement, Seeker>("seeker");
        private static readonly AccessTools.FieldRef<BotEntityMovement, Vector3?> targetPosition = AccessTools.FieldRefAccess<BotEntityMovement, Vector3?>("targetPosition");
        private static readonly AccessTools.FieldRef<Seeker, Path> prevPath = AccessTools.FieldRefAccess<Seeker, Path>("prevPath");
        private static readonly AccessTools.FieldRef<SurvivorBotEntityMovement, bool> sprint = AccessTools.FieldRefAccess<SurvivorBotEntityMovement, bool>("sprint");
        /// <summary>
        /// The state field is the value Pathfinding dispatches on at each pass of its outer loop.
        /// </summary>
        private static readonly AccessTools.FieldRef<SurvivorBotEntityMovement, SurvivorBotEntityMovement.SurvivorStates> state = AccessTools.FieldRefAccess<SurvivorBotEntityMovement, SurvivorBotEntityMovement.SurvivorStates>("state");
        private static readonly AccessTools.FieldRef<SurvivorBotEntityMovement, float> stateStartTime = AccessTools.FieldRefAccess<SurvivorBotEntityMovement, float>("stateStartTime");
        /// <summary>
        /// stopPath is a one-shot request: writers set it true to break the running movement loop,
        /// and Pathfinding clears it before it reads the next state.
        /// </summary>
        private static readonly AccessTools.FieldRef<SurvivorBotEntityMovement, bool> stopPath = AccessTools.FieldRefAccess<SurvivorBotEntityMovement, bool>("stopPath");
        private static readonly AccessTools.FieldRef<SurvivorBotEntityMovement, GameObject> targetGoal = AccessTools.FieldRefAccess<SurvivorBotEntityMovement, GameObject>("targetGoal");
        /// <summary>
        /// One flag per group, set when a member spots the monster at a vulnerable moment; while it
        /// is set, Coordinator sends that group's members near a weakened monster into Fleeing.
        /// </summary>
        private static readonly List<bool> CreatureSpotted = [];
        private static readonly List<GoalInstance> Discovered = [];
        /// <summary>
        /// Groups of bot controllers; a member's position in its list is its slot in
        /// TargetGoalInstances and TargetFinaleKeyInstances, and a group's index is shared with
        /// CreatureSpotted and Leaders.
        /// </summary>
        internal static readonly List<List<SurvivorController>> Investigators = [];
        /// <summary>
        /// Per group, the number of members in PathingOther or PathingGoal: it rises when
        /// Coordinator starts a member exploring and falls when such a member is switched away, so
        /// an idle member only takes work while the count is zero.
        /// </summary>
        private static readonly List<int> Leaders = [];
        /// <summary>
        /// Set once a rescuer is dispatched; only Reset clears it, so Coordinator sends at most one
        /// rescuer between resets.
        /// </summary>
        private static bool Savior = false;
        /// <summary>
        /// Per group and slot, the goal that member has claimed, or null; GetNearestGoalInstance
        /// skips any goal present anywhere in these lists.
        /// </summary>
        private static readonly List<List<GoalInstance>> TargetGoalInstances = [];
        /// <summary>
        /// Per group and slot, the finale key that member has claimed, or null;
        /// GetNearestFinaleKeyInstance skips any key present here.
        /// </summary>
        private static readonly List<List<FinaleKeyInstance>> TargetFinaleKeyInstances = [];

        /// <summary>
        /// Posts a team chat line as the given survivor. The chat object is private, so reflection
        /// resolves the persistent-data type by name, builds GameManager.TryGetPersistentData for
        /// that type and invokes it; its out parameter is written back into the arguments array.
        /// </summary>
        public static void AddChatEntry(SurvivorData survivorData, string chatEntry)
        {
            var mode = AccessTools.TypeByName("Logic.Mode.WhiteNoisePersistentGameData");
            var arguments = new object[1];
            typeof(GameManager).GetMethod("TryGetPersistentData").MakeGenericMethod(mode).Invoke(null, arguments);
            // After Invoke, arguments[0] holds the out value.
            var persistentData = arguments[0];
            var networkLogic = mode.GetField("networkLogic", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(persistentData);
            // Ids that start with Classic get a space after that prefix, because Substring(7)
            // drops its seven letters: ClassicFoo becomes Classic Foo. Other ids are used
            // unchanged.
            var characterName = survivorData.CharacterDefinition.Id.StartsWith("Classic") ? "Classic " + survivorData.CharacterDefinition.Id.Substring(7) : survivorData.CharacterDefinition.Id;

            ((WhiteNoiseNetworkLogic)networkLogic).AddChatEntry(WhiteNoiseNetworkLogic.ChatMsgTypes.CharacterChat, characterName, false, chatEntry, survivorData.IsAlive, false, true);
        }
        /// <summary>
        /// Chooses each bot's next state from the monster and group state. It only writes state,
        /// stopPath, claims and Leaders, and the Pathfinding coroutines act on them. The steps run
        /// in order: clear alerts, pick a rescuer, send endangered members fleeing, then reset a
        /// caught member and give idle members work.
        /// </summary>
        public static void Coordinator()
        {
            // While the monster is grabbing, holding a survivor or has won, every group's alert
            // flag is cleared, so no group is sent fleeing from it.
            if (StageScript.Instance.Monster.Data.State == MonsterData.MonsterStates.Grab || StageScript.Instance.Monster.Data.State == MonsterData.MonsterStates.Caught || StageScript.Instance.Monster.Data.State == MonsterData.MonsterStates.Win) for (var i = 0; i < CreatureSpotted.Count; i++) CreatureSpotted[i] = false;
            // A rescue starts only for a caught survivor with lives left, and only when no rescue
            // has already been dispatched.
            if (StageScript.Instance.Monster.Data.CaughtSurvivor != null && StageScript.Instance.Monster.Data.CaughtSurvivor.LivesLeft > 0 && !Savior)
            {
                SurvivorController savior = null;
                // Candidates are alive, are not the caught survivor and are within 30 units of the
                // monster. A later candidate replaces the current one when its distance to the
                // monster is no greater than the current candidate's.
                foreach (var investigators in Investigators)
                    foreach (var investigator in investigators)
                        if (investigator.Data != StageScript.Instance.Monster.Data.CaughtSurvivor && investigator.Data.IsAlive && Vector3.Distance(investigator.transform.position, StageScript.Instance.Monster.transform.position) <= 30f)
                            if (savior == null || Vector3.Distance(investigator.transform.position, StageScript.Instance.Monster.transform.position) <= Vector3.Distance(savior.transform.position, StageScript.Instance.Monster.transform.position)) savior = investigator;
                if (savior != null)
                {
                    // A member taken out of PathingGoal or PathingOther must lower its group's
                    // Leaders count; otherwise its group would keep grouping behind a member that
                    // is no longer exploring.
                    for (var i = 0; i < Investigators.Count; i++)
                    {
                        if (Investigators[i].Contains(savior))
                        {
                            if (state((SurvivorBotEntityMovement)savior.Movement) == SurvivorBotEntityMovement.SurvivorStates.PathingGoal || state((SurvivorBotEntityMovement)savior.Movement) == SurvivorBotEntityMovement.SurvivorStates.PathingOther)
                                Leaders[i] -= 1;
                            break;
                        }
                    }
                    // The state is set before stopPath, so the coroutine breaks its current loop
                    // and picks up PathingSavior on its next pass.
                    state((SurvivorBotEntityMovement)savior.Movement) = SurvivorBotEntityMovement.SurvivorStates.PathingSavior;
                    stopPath((SurvivorBotEntityMovement)savior.Movement) = true;
                    Savior = true;
                }
            }
            for (var i = 0; i < Investigators.Count; i++)
            {
                // Only alerted groups flee, and only their members within 30 units of a monster
                // that is flashed, losing endurance or in terror and who are not already fleeing.
                if (CreatureSpotted[i])
                {
                    for (var j = 0; j < Investigators[i].Count; j++)
                    {
                        var survivorBotEntityMovement = (SurvivorBotEntityMovement)Investigators[i][j].Movement;
                        if ((StageScript.Instance.Monster.Data.IsFlashed || StageScript.Instance.Monster.Data.IsLosingEndurance || StageScript.Instance.Monster.Data.IsTerror) && state(survivorBotEntityMovement) != SurvivorBotEntityMovement.SurvivorStates.Fleeing && Vector3.Distance(Investigators[i][j].transform.position, StageScript.Instance.Monster.transform.position) < 30f)
                        {
                            if (state(survivorBotEntityMovement) == SurvivorBotEntityMovement.SurvivorStates.PathingGoal || state(survivorBotEntityMovement) == SurvivorBotEntityMovement.SurvivorStates.PathingOther)
                                Leaders[i] -= 1;
                            state(survivorBotEntityMovement) = SurvivorBotEntityMovement.SurvivorStates.Fleeing;
                            stopPath(survivorBotEntityMovement) = true;
                        }
                    }
                }
                for (var j = 0; j < Investigators[i].Count; j++)
                {
                    // A caught member that is not Idle is dropped to Idle with both of its claims
                    // released, so its goal or key becomes available to the others.
                    if (state((SurvivorBotEntityMovement)Investigators[i][j].Movement) != SurvivorBotEntityMovement.SurvivorStates.Idle && StageScript.Instance.Monster.Data.CaughtSurvivor != null && Investigators[i][j] == StageScript.Instance.Monster.Data.CaughtSurvivor.Controller)
                    {
                        if (state((SurvivorBotEntityMovement)Investigators[i][j].Movement) == SurvivorBotEntityMovement.SurvivorStates.PathingGoal || state((SurvivorBotEntityMovement)Investigators[i][j].Movement) == SurvivorBotEntityMovement.SurvivorStates.PathingOther)
                            Leaders[i] -= 1;
                        TargetFinaleKeyInstances[i][j] = null;
                        TargetGoalInstances[i][j] = null;
                        state((SurvivorBotEntityMovement)Investigators[i][j].Movement) = SurvivorBotEntityMovement.SurvivorStates.Idle;
                        stopPath((SurvivorBotEntityMovement)Investigators[i][j].Movement) = true;
                    }
                    if (StageScript.Instance.Monster.Data.CaughtSurvivor == null || Investigators[i][j] != StageScript.Instance.Monster.Data.CaughtSurvivor.Controller)
                    {
                        var survivorBotEntityMovement = (SurvivorBotEntityMovement)Investigators[i][j].Movement;
                        // Dead members are set to Grouping so they keep following their partner;
                        // continue skips goal assignment for them.
                        if (!Investigators[i][j].Data.IsAlive && state(survivorBotEntityMovement) != SurvivorBotEntityMovement.SurvivorStates.Grouping)
                        {
                            if (state(survivorBotEntityMovement) == SurvivorBotEntityMovement.SurvivorStates.PathingGoal || state(survivorBotEntityMovement) == SurvivorBotEntityMovement.SurvivorStates.PathingOther)
                                Leaders[i] -= 1;
                            state(survivorBotEntityMovement) = SurvivorBotEntityMovement.SurvivorStates.Grouping;
                            stopPath(survivorBotEntityMovement) = true;
                            continue;
                        }
                        // Only idle members get new work; members already moving are left to their
                        // coroutine.
                        if (state(survivorBotEntityMovement) != SurvivorBotEntityMovement.SurvivorStates.Idle)
                            continue;
                        // An idle member takes work when its group has no explorer, or during the
                        // finale; otherwise it groups. Example: a group of three idle members with
                        // no claims, Leaders at 0 and no finale. The first becomes PathingOther
                        // and Leaders becomes 1, so the next two see a nonzero count in the same
                        // pass and are set to Grouping.
                        if (Leaders[i] == 0 || StageScript.Instance.IsFinale)
                        {
                            if (StageScript.Instance.IsFinale)
                            {
                                // In the finale each idle member is stopped, its goal claim is
                                // released and it is given the nearest key that nobody has
                                // claimed, which it then goes for.
                                stopPath((SurvivorBotEntityMovement)Investigators[i][j].Movement) = true;
                                TargetGoalInstances[i][j] = null;
                                TargetFinaleKeyInstances[i][j] = GetNearestFinaleKeyInstance(Investigators[i][j].transform.position);
                                if (TargetFinaleKeyInstances[i][j] != null)
                                    state(survivorBotEntityMovement) = SurvivorBotEntityMovement.SurvivorStates.PathingGoal;
                            }
                            else if (TargetGoalInstances[i][j] != null)
                            {
                                // A claimed goal that is cleared, no longer interactable (eggs
                                // excepted) or no longer a valid bot goal is swapped for the
                                // nearest unclaimed one.
                                if (TargetGoalInstances[i][j].IsCleared || (!TargetGoalInstances[i][j].IsInteractable && !(TargetGoalInstances[i][j] is EggInstance)) || !TargetGoalInstances[i][j].IsValidBotGoal)
                                {
                                    stopPath((SurvivorBotEntityMovement)Investigators[i][j].Movement) = true;
                                    TargetGoalInstances[i][j] = GetNearestGoalInstance(Investigators[i][j].transform.position);
                                }
                                // A member still holding a claim goes back to it as an explorer.
                                if (TargetGoalInstances[i][j] != null)
                                {
                                    state(survivorBotEntityMovement) = SurvivorBotEntityMovement.SurvivorStates.PathingGoal;
                                    Leaders[i] += 1;
                                }
                            }
                            else
                            {
                                // A member without a claim starts exploring and is counted in
                                // Leaders.
                                state(survivorBotEntityMovement) = SurvivorBotEntityMovement.SurvivorStates.PathingOther;
                                Leaders[i] += 1;
                            }
                        }
                        else
                        {
                            state(survivorBotEntityMovement) = SurvivorBotEntityMovement.SurvivorStates.Grouping;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Returns the closest key that exists, is not picked and is not claimed in any slot of
        /// TargetFinaleKeyInstances, or null when none is left. Distances are straight-line, and
        /// the strict comparison keeps the earlier key on a tie.
        /// </summary>
        public static FinaleKeyInstance GetNearestFinaleKeyInstance(Vector3 survivorPosition)
        {
            FinaleKeyInstance target = null;
            foreach (var finaleKeyInstance in StageScript.Instance.FinaleKeys)
                if (finaleKeyInstance != null && !finaleKeyInstance.IsPicked)
                {
                    var isTargeted = false;
                    foreach (var targetFinaleKeyInstance in TargetFinaleKeyInstances)
                        if (targetFinaleKeyInstance.Contains(finaleKeyInstance))
                        {
                            isTargeted = true;
                            break;
                        }
                    if (!isTargeted)
                        if (target == null || Vector3.Distance(survivorPosition, finaleKeyInstance.transform.position) < Vector3.Distance(survivorPosition, target.transform.position))
                            target = finaleKeyInstance;
                }
            return target;
        }
        /// <summary>
        /// Runs the same search over stage goals. A goal qualifies when it is not cleared, is
        /// interactable or an egg, and is a valid bot goal. A claim held by any bot excludes it,
        /// including the caller's own claim.
        /// </summary>
        public static GoalInstance GetNearestGoalInstance(Vector3 survivorPosition)
        {
            GoalInstance target = null;
            foreach (var goalInstance in StageScript.Instance.Goals)
                if (goalInstance != null && !goalInstance.IsCleared && (goalInstance.IsInteractable || goalInstance is EggInstance) && goalInstance.IsValidBotGoal)
                {
                    var isTargeted = false;
                    foreach (var targetGoalInstance in TargetGoalInstances)
                        if (targetGoalInstance.Contains(goalInstance))
                        {
                            isTargeted = true;
                            break;
                        }
                    if (!isTargeted)
                        if (target == null || Vector3.Distance(survivorPosition, goalInstance.transform.position) < Vector3.Distance(survivorPosition, target.transform.position))
                            target = goalInstance;
                }
            return target;
        }
        /// <summary>
        /// Stores the path and target in the movement's private fields before the seeker starts, so
        /// the completion checks in Pathfinding treat the new path as the last assigned one.
        /// </summary>
        public static void Pathfind(SurvivorBotEntityMovement survivorBotEntityMovement, Path path, Vector3? targetPosition)
        {
            lastAssignedPath(survivorBotEntityMovement) = path;
            AI.targetPosition(survivorBotEntityMovement) = targetPosition;
            seeker(survivorBotEntityMovement).StartPath(lastAssignedPath(survivorBotEntityMovement));
        }
        /// <summary>
        /// Runs once per bot movement. Each frame it yields, finds its group once, then dispatches
        /// on the state field. The chosen movement loop runs until stopPath or its own exit
        /// condition, and control then returns to dispatch.
        /// </summary>
        public static IEnumerator Pathfinding(SurvivorBotEntityMovement __instance)
        {
            // Starting Idle keeps the bot still until Coordinator assigns a state.
            state(__instance) = SurvivorBotEntityMovement.SurvivorStates.Idle;
            List<SurvivorController> Group = null;
            for (;;)
            {
                yield return null;
                // Nothing runs until Reset has placed this controller in a group; the list it
                // finds is cached for the group and slot lookups below.
                if (Group == null)
                {
                    if (Investigators == null)
                        continue;
                    foreach (var group in Investigators)
                        if (group.Contains(__instance.Controller))
                        {
                            Group = group;
                            break;
                        }
                    if (Group == null)
                        continue;
                }
                // A stop request that ended the previous loop is cleared here, after the break and
                // before the new state is read.
                stopPath(__instance) = false;
                if (state(__instance) == SurvivorBotEntityMovement.SurvivorStates.Idle)
                {
                    continue;
                }
                if (state(__instance) == SurvivorBotEntityMovement.SurvivorStates.PathingSavior)
                {
                    // Announces the rescue with quick chat and a team chat line, then sprints
                    // along a path to the monster's position.
                    StageScript.Instance.QuickChatReceived(__instance.Controller.PlayerSlot, 3, 0);
                    AddChatEntry(__instance.Controller.Data, "Don't worry, I got this!");
                    var Path = ABPath.Construct(__instance.Controller.transform.position, StageScript.Instance.Monster.transform.position);
                    sprint(__instance) = true;
                    Pathfind((SurvivorBotEntityMovement)__instance.Controller.Movement, Path, StageScript.Instance.Monster.transform.position);
                    for (;;)
                    {
                        yield return null;
                        // Losing the caught survivor sets Idle and ends the loop, as does a stop
                        // request; until then the bot repaths to the monster each time its last
                        // path completes.
                        if (StageScript.Instance.Monster.Data.CaughtSurvivor == null)
                        {
                            state(__instance) = SurvivorBotEntityMovement.SurvivorStates.Idle;
                            break;
                        }
                        if (stopPath(__instance))
                            break;
                        if (currentPath(__instance) == null && lastAssignedPath(__instance) != null && lastAssignedPath(__instance).CompleteState == PathCompleteState.Complete)
                            Pathfind(__instance, ABPath.Construct(__instance.Controller.transform.position, StageScript.Instance.Monster.transform.position), StageScript.Instance.Monster.transform.position);
                    }
                    continue;
                }
                if (state(__instance) == SurvivorBotEntityMovement.SurvivorStates.Fleeing)
                {
                    // A flee path leads away from the monster's current position; the target
                    // position is cleared because there is no fixed destination.
                    var Path = FleePath.Construct(__instance.Controller.transform.position, StageScript.Instance.Monster.transform.position, 25000);
                    stateStartTime(__instance) = Time.time;
                    lastAssignedPath(__instance) = Path;
                    targetPosition(__instance) = null;
                    seeker(__instance).StartPath(lastAssignedPath(__instance));
                    for (;;)
                    {
                        yield return null;
                        // The bot sprints only while the monster is within 10 units.
                        sprint(__instance) = Vector3.Distance(__instance.Controller.transform.position, StageScript.Instance.Monster.transform.position) < 10f;
                        if (stopPath(__instance))
                            break;
                        // Fleeing ends as soon as the monster stops losing endurance; the bot goes
                        // Idle so Coordinator can reassign it.
                        if (!StageScript.Instance.Monster.Data.IsLosingEndurance)
                        {
                            state(__instance) = SurvivorBotEntityMovement.SurvivorStates.Idle;
                            break;
                        }
                        // Each completed flee path is followed by a fresh one built from the
                        // current positions.
                        if (currentPath(__instance) == null && lastAssignedPath(__instance) != null && lastAssignedPath(__instance).CompleteState == PathCompleteState.Complete)
                            Pathfind(__instance, FleePath.Construct(__instance.Controller.transform.position, StageScript.Instance.Monster.transform.position, 25000), null);
                    }
                    continue;
                }
                if (state(__instance) == SurvivorBotEntityMovement.SurvivorStates.PathingGoal)
                {
                    if (StageScript.Instance.IsFinale)
                    {
                        // The key is read from this bot's claim slot, found through the group's
                        // index and the member's position in the group.
                        var finaleKeyInstance = TargetFinaleKeyInstances[Investigators.IndexOf(Group)][Group.IndexOf(__instance.Controller)];
                        var Path = ABPath.Construct(__instance.Controller.transform.position, finaleKeyInstance.transform.position);
                        sprint(__instance) = false;
                        stateStartTime(__instance) = Time.time;
                        lastAssignedPath(__instance) = Path;
                        targetPosition(__instance) = finaleKeyInstance.transform.position;
                        seeker(__instance).StartPath(lastAssignedPath(__instance));
                        // Waits until there is no current path and the last assigned one is
                        // Complete, or leaves earlier on a stop request. The outer loop then
                        // dispatches again, and the state is still PathingGoal unless something
                        // changed it.
                        do
                        {
                            yield return null;
                            // A picked or destroyed key sends the bot back to Idle for a new
                            // assignment.
                            if (finaleKeyInstance == null || finaleKeyInstance.IsPicked)
                            {
                                targetGoal(__instance) = null;
                                state(__instance) = SurvivorBotEntityMovement.SurvivorStates.Idle;
                                break;
                            }
                            if (stopPath(__instance))
                                break;
                        }
                        while (currentPath(__instance) != null || lastAssignedPath(__instance) == null || lastAssignedPath(__instance).CompleteState != PathCompleteState.Complete);
                    }
                    else
                    {
                        var goalInstance = TargetGoalInstances[Investigators.IndexOf(Group)][Group.IndexOf(__instance.Controller)];
                        var Path = ABPath.Construct(__instance.Controller.transform.position, goalInstance.transform.position);
                        sprint(__instance) = false;
                        stateStartTime(__instance) = Time.time;
                        lastAssignedPath(__instance) = Path;
                        targetPosition(__instance) = goalInstance.transform.position;
                        seeker(__instance).StartPath(lastAssignedPath(__instance));
                        do
                        {
                            yield return null;
                            // When the goal becomes unusable, its claim and the group's Leaders
                            // count are released together, so Coordinator can start a new
                            // explorer.
                            if (goalInstance == null || goalInstance.IsCleared || (!(goalInstance is EggInstance) && !goalInstance.IsInteractable) || !goalInstance.IsValidBotGoal)
                            {
                                targetGoal(__instance) = null;
                                TargetGoalInstances[Investigators.IndexOf(Group)][Group.IndexOf(__instance.Controller)] = null;
                                Leaders[Investigators.IndexOf(Group)] -= 1;
                                state(__instance) = SurvivorBotEntityMovement.SurvivorStates.Idle;
                                break;
                            }
                            if (stopPath(__instance))
                                break;
                        }
                        while (currentPath(__instance) != null || lastAssignedPath(__instance) == null || lastAssignedPath(__instance).CompleteState != PathCompleteState.Complete);
                    }
                    continue;
                }
                if (state(__instance) == SurvivorBotEntityMovement.SurvivorStates.PathingOther)
                {
                    var nearestGoalInstance = GetNearestGoalInstance(__instance.Controller.transform.position);
                    // A bot that starts exploring with no unclaimed goal within 20 units asks the
                    // team to follow.
                    if (nearestGoalInstance == null || Vector3.Distance(__instance.Controller.transform.position, nearestGoalInstance.transform.position) > 20f)
                    {
                        AddChatEntry(__instance.Controller.Data, "Follow me!");
                        StageScript.Instance.QuickChatReceived(__instance.Controller.PlayerSlot, 0, 0);
                    }
                    // Exploring is a random walk: a random path from the current position,
                    // replaced whenever it completes.
                    var Path = RandomPath.Construct(__instance.Controller.transform.position, 50000);
                    Pathfind(__instance, Path, null);
                    for (;;)
                    {
                        yield return null;
                        // The nearest unclaimed goal is looked up again each frame, so a goal is
                        // claimed as soon as it comes within 20 units.
                        var goalInstance = GetNearestGoalInstance(__instance.Controller.transform.position);
                        // A stop request keeps a state its writer set.
                        if (stopPath(__instance))
                        {
                            if (state(__instance) == SurvivorBotEntityMovement.SurvivorStates.PathingOther)
                                state(__instance) = SurvivorBotEntityMovement.SurvivorStates.Idle;
                            break;
                        }
                        // A bot caught while exploring gives up its own Leaders count.
                        if (StageScript.Instance.Monster.Data.CaughtSurvivor == __instance.Controller.Data)
                        {
                            Leaders[Investigators.IndexOf(Group)] -= 1;
                            state(__instance) = SurvivorBotEntityMovement.SurvivorStates.Idle;
                            break;
                        }
                        // Claims the goal, names its kind in team chat, sends the goal-found
                        // contextual chat and switches to PathingGoal.
                        if (goalInstance != null && Vector3.Distance(__instance.Controller.transform.position, goalInstance.transform.position) <= 20f)
                        {
                            TargetGoalInstances[Investigators.IndexOf(Group)][Group.IndexOf(__instance.Controller)] = goalInstance;
                            if (goalInstance is BookInstance)
                                AddChatEntry(__instance.Controller.Data, "I'm hearing a grimoire!");
                            if (goalInstance is CombinationLockInstance)
                                AddChatEntry(__instance.Controller.Data, "I'm hearing a chest!");
                            if (goalInstance is EggInstance)
                                AddChatEntry(__instance.Controller.Data, "I'm hearing a prism!");
                            if (goalInstance is RitualPentagramInstance)
                                AddChatEntry(__instance.Controller.Data, "I'm hearing a rift!");
                            if (goalInstance is TapeInstance)
                                AddChatEntry(__instance.Controller.Data, "I'm hearing a tape!");
                            StageScript.Instance.ContextualChatReceived(__instance.Controller.PlayerSlot, ContextualTypes.GoalFound, 0, 0, 0);
                            state(__instance) = SurvivorBotEntityMovement.SurvivorStates.PathingGoal;
                            break;
                        }
                        else if (goalInstance != null && __instance.Controller.Data.CompassCooldown.IsMaxedOut)
                        {
                            // When the compass cooldown is full and a goal is left, it is spent to
                            // claim the nearest unclaimed goal at any distance.
                            __instance.Controller.Data.CompassCooldown.Reset();
                            TargetGoalInstances[Investigators.IndexOf(Group)][Group.IndexOf(__instance.Controller)] = GetNearestGoalInstance(__instance.Controller.transform.position);
                            state(__instance) = SurvivorBotEntityMovement.SurvivorStates.PathingGoal;
                            break;
                        }
                        // Wandering continues with a new random path each time the last one
                        // completes.
                        if (currentPath(__instance) == null && lastAssignedPath(__instance) != null && lastAssignedPath(__instance).CompleteState == PathCompleteState.Complete)
                        {
                            var path = RandomPath.Construct(__instance.Controller.transform.position, 50000);
                            Pathfind(__instance, path, null);
                        }
                    }
                    continue;
                }
                if (state(__instance) == SurvivorBotEntityMovement.SurvivorStates.Grouping)
                {
                    // Each member follows the one before it, and the first follows the last.
                    // Example: in a group of three, slot 0 follows slot 2, slot 1 follows slot 0
                    // and slot 2 follows slot 1. A lone member's partner is itself.
                    var Partner = Group.IndexOf(__instance.Controller) - 1;
                    if (Partner < 0) Partner = Group.Count - 1;
                    var Path = ABPath.Construct(__instance.Controller.transform.position, Group[Partner].transform.position);
                    stateStartTime(__instance) = Time.time;
                    lastAssignedPath(__instance) = Path;
                    targetPosition(__instance) = Group[Partner].transform.position;
                    seeker(__instance).StartPath(lastAssignedPath(__instance));
                    for (;;)
                    {
                        yield return null;
                        // A dead partner sends the bot back to Idle for Coordinator to reassign.
                        if (!Group[Partner].Data.IsAlive)
                        {
                            state(__instance) = SurvivorBotEntityMovement.SurvivorStates.Idle;
                            break;
                        }
                        // The bot sprints to catch up while more than 10 units behind its partner.
                        sprint(__instance) = Vector3.Distance(__instance.Controller.transform.position, Group[Partner].transform.position) > 10f;
                        if (stopPath(__instance))
                            break;
                        // Raises the group alert once when the monster is seen by this bot, or is
                        // within 20 units while losing endurance, flashed, lit by a flashlight,
                        // dizzy, under direct light or during totem placement. This is skipped
                        // while the monster is grabbing, holding a survivor or has won.
                        if ((__instance.Controller.Data.CurrentMonsterVisibility > 0f || (StageScript.Instance.Monster.Data.IsLosingEndurance && Vector3.Distance(__instance.Controller.transform.position, StageScript.Instance.Monster.transform.position) < 20f) || (StageScript.Instance.Monster.Data.IsFlashed && Vector3.Distance(__instance.Controller.transform.position, StageScript.Instance.Monster.transform.position) < 20f) || (StageScript.Instance.Monster.Data.FlashlightVisibility > 0f && Vector3.Distance(__instance.Controller.transform.position, StageScript.Instance.Monster.transform.position) < 20f) || (StageScript.Instance.Monster.Data.IsDizzy && Vector3.Distance(__instance.Controller.transform.position, StageScript.Instance.Monster.transform.position) < 20f) || (StageScript.Instance.Monster.Data.UnderDirectLight && Vector3.Distance(__instance.Controller.transform.position, StageScript.Instance.Monster.transform.position) < 20f) || (StageScript.Instance.Monster.Data.TotemBeingPlaced && Vector3.Distance(__instance.Controller.transform.position, StageScript.Instance.Monster.transform.position) < 20f)) && !CreatureSpotted[Investigators.IndexOf(Group)] && StageScript.Instance.Monster.Data.State != MonsterData.MonsterStates.Grab && StageScript.Instance.Monster.Data.State != MonsterData.MonsterStates.Caught && StageScript.Instance.Monster.Data.State != MonsterData.MonsterStates.Win)
                        {
                            StageScript.Instance.QuickChatReceived(__instance.Controller.PlayerSlot, 1, 0);
                            CreatureSpotted[Investigators.IndexOf(Group)] = true;
                        }
                        // The path to the partner is rebuilt when it completes and also every 0.75
                        // seconds, because the partner keeps moving.
                        if (currentPath(__instance) == null && lastAssignedPath(__instance) != null && lastAssignedPath(__instance).CompleteState == PathCompleteState.Complete)
                            Pathfind(__instance, ABPath.Construct(__instance.Controller.transform.position, Group[Partner].transform.position), null);
                        if (Time.time - stateStartTime(__instance) > .75f)
                        {
                            stateStartTime(__instance) = Time.time;
                            Pathfind(__instance, ABPath.Construct(__instance.Controller.transform.position, Group[Partner].transform.position), null);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Rebuilds all shared state for a new stage. Every list is emptied, then one group is
        /// created with its own entries. Each bot is placed in a group together with a null goal
        /// claim and a null key claim, so slot indices line up across the three lists. Must run
        /// before Coordinator, which indexes these lists by group and slot.
        /// </summary>
        public static void Reset()
        {
            Discovered.Clear();
            // Inner group lists are emptied before being dropped, so a Pathfinding coroutine that
            // cached one sees it empty.
            foreach (var group in Investigators) group.Clear();
            CreatureSpotted.Clear();
            Leaders.Clear();
            Savior = false;
            Tracker = null;
            Tracked = null;
            TargetFinaleKeyInstances.Clear();
            TargetGoalInstances.Clear();
            Investigators.Clear();
            Investigators.Add([]);
            TargetFinaleKeyInstances.Add([]);
            TargetGoalInstances.Add([]);
            CreatureSpotted.Add(false);
            Leaders.Add(0);
            var botCount = 0;
            var passiveBots = new List<SurvivorController>();
            // Bots with base stealth of at least 1.25 go on the passive list; botCount counts
            // every bot.
            foreach (var investigator in StageScript.Instance.Survivors)
                if (investigator.IsBot)
                {
                    if (investigator.Data.Stealth.BaseValue >= 1.25f)
                        passiveBots.Add(investigator);
                    botCount++;
                }
            // With more than one group, bots are split by the passive list when it has two or more
            // entries, and otherwise added to the smaller group. With a single group, each bot
            // goes to group 0.
            foreach (var investigator in StageScript.Instance.Survivors)
                if (investigator.IsBot)
                    if (Investigators.Count > 1)
                        if (passiveBots.Count > 1)
                        {
                            TargetFinaleKeyInstances[passiveBots.Contains(investigator) ? 1 : 0].Add(null);
                            TargetGoalInstances[passiveBots.Contains(investigator) ? 1 : 0].Add(null);
                            Investigators[passiveBots.Contains(investigator) ? 1 : 0].Add(investigator);
                        }
                        else if (Investigators[0].Count > Investigators[1].Count)
                        {
                            TargetFinaleKeyInstances[1].Add(null);
                            TargetGoalInstances[1].Add(null);
                            Investigators[1].Add(investigator);
                        }
                        else
                        {
                            TargetFinaleKeyInstances[0].Add(null);
                            TargetGoalInstances[0].Add(null);
                            Investigators[0].Add(investigator);
                        }
                    else
                    {
                        TargetFinaleKeyInstances[0].Add(null);
                        TargetGoalInstances[0].Add(null);
                        Investigators[0].Add(investigator);
                    }
            foreach (var group in Investigators) group.Sort((a, b) => a.Data.Exploration.Value.CompareTo(b.Data.Exploration.Value));
            // Logs the passive and non-passive counts, then each group's members by character id.
            Plugin.Instance?.LoggerInstance.LogInfo($"There are {passiveBots.Count} survivors with 7+ Stealth and {botCount - passiveBots.Count} survivors with 6- Stealth.");
            for (var i = 0; i < Investigators.Count; i++)
                for (var j = 0; j < Investigators[i].Count; j++)
                    Plugin.Instance?.LoggerInstance.LogInfo($"Group #{i}: {Investigators[i][j].Data.CharacterDefinition.Id}");
        }
            /// <summary>
        /// Looked up by name and parameter types, so a change to the game's constructor signature gives
        /// null here and Create fails on Invoke.
        /// </summary>
        private static ConstructorInfo PlayerSpawnData = AccessTools.TypeByName("PlayerSpawnData").GetConstructor(new Type[] { typeof(byte), typeof(int), typeof(ClothingDefinition), typeof(FlashlightDefinition), typeof(int), typeof(Teams), typeof(LightstickColors), typeof(int) });
        /// <summary>
        /// This overload takes a totem and omits the lightstick colour, giving seven arguments instead
        /// of eight.
        /// </summary>
        private static ConstructorInfo PlayerSpawnDataCreature = AccessTools.TypeByName("PlayerSpawnData").GetConstructor(new Type[] { typeof(byte), typeof(int), typeof(ClothingDefinition), typeof(TotemDefinition), typeof(int), typeof(Teams), typeof(int) });

        /// <summary>
        /// A random delay of 0.75 to 1.75 seconds staggers replies, so nearby bots do not all answer
        /// together.
        /// </summary>
        public static IEnumerator Reply(SurvivorController survivor)
        {
            yield return new WaitForSeconds(GameMath.Random.NextFloat(0.75f, 1.75f));
            StageScript.Instance.QuickChatReceived(survivor.PlayerSlot, 2, 0);
        }

        public static IEnumerator Follow(SurvivorController caller)
        {
            // Waits half a second before checking for bots that are close by.
            yield return new WaitForSeconds(0.5f);
            int nearbyBots = 0;
            foreach (SurvivorController survivor in StageScript.Instance.Survivors)
            {
                // Counts only other living bots within 15 units, and each one replies after its own delay.
                if (survivor != caller && survivor.IsBot && Vector3.Distance(caller.transform.position, survivor.transform.position) < 15f)
                {
                    if (!survivor.Data.IsAlive) continue;
                    StageScript.Instance.StartCoroutine(AI.Reply(survivor));
                    nearbyBots++;
                }
            }

            // The caller sends its cue only if at least one bot was counted, so it is never left without
            // an answer.
            if (nearbyBots > 0)
            {
                StageScript.Instance.QuickChatReceived(caller.PlayerSlot, 0, 0);
            }
        }

        public static void Tape(SurvivorController survivor)
        {
            StageScript.Instance.ContextualChatReceived(survivor.PlayerSlot, ContextualTypes.Tape, 0, 0, 0);
        }

        /// <summary>
        /// Each character picked is appended to players, so later picks in the loop and the caller can
        /// see it.
        /// </summary>
        public static List<object> Create(List<CharacterDefinition> players, int investigators, int spawn)
        {
            List<object> spawnData = new List<object>();

            for (int i = 0; i < investigators; i++)
            {
                CharacterDefinition character = CharacterManager.GetRandomCharacter(Teams.Investigations, players, 1);
                ClothingDefinition clothing = CharacterManager.GetRandomClothing(character, 100);
                FlashlightDefinition flashlight = CharacterManager.RandomFlashlight();
                int colorVariation = GameMath.Random.Next(flashlight.ColorVariations);
                players.Add(character);

                // Slots start at 101 and spawn points wrap modulo 4; with spawn 3, bots 0 to 2 get points
                // 3, 0 and 1. The byte cast wraps once 101 + i goes past 255.
                spawnData.Add(PlayerSpawnData.Invoke(new object[] { (byte)(101 + i), 1000, clothing, flashlight, colorVariation, Teams.Investigations, LightstickColors.None, (spawn + i) % 4 }));
            }

            return spawnData;
        }

        public static List<object> CreateMonsters(List<CharacterDefinition> players, int monsters, int spawn)
        {
            List<object> spawnData = new List<object>();

            for (int i = 0; i < monsters; i++)
            {
                CharacterDefinition character = CharacterManager.GetRandomCharacter(Teams.Monsters, players, 100);
                ClothingDefinition clothing = CharacterManager.RandomMonsterClothing(100);
                TotemDefinition totem = CharacterManager.RandomTotem(100);
                int colorVariation = GameMath.Random.Next(totem.ColorVariations);
                players.Add(character);

                // Monster slots start at 111, so more than ten investigator bots would reach the monster
                // slot range.
                spawnData.Add(PlayerSpawnDataCreature.Invoke(new object[] { (byte)(111 + i), 1000, clothing, totem, colorVariation, Teams.Monsters, (spawn + i) % 4 }));
            }

            return spawnData;
        }

        public static SurvivorController Tracker = null;
        public static GameObject Tracked = null;
    }
}
