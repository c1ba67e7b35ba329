/*
 * Stage tests for the plugin that Host loads: balancing formulas in and out of competitive mode,
 * goal spawn counts, per-game resets and the ranking decision, goal clearing and the finale,
 * catches, survivor item rules, creature perk setup, the flashbang, and the survivor bots' roles.
 * Host.Stage builds a stage in a given mode, and Host.Monster sets up its monster. Goal adds extra
 * tape goals at chosen points. ClearGoal reaches the stage's private goal-clearing method. Bot
 * behaviour is checked after a few Host.Frames, through each bot's state, target and last path.
 */
using System.Linq;
using Competitive;
using HarmonyLib;
using Logic.Perks.Totems;
using UnityEngine;
using Xunit;

public class StageTests
{
    /// <summary>
    /// ClearGoal is private on StageScript, so it is looked up once by name and invoked by
    /// reflection.
    /// </summary>
    static readonly System.Reflection.MethodInfo ClearGoal = AccessTools.Method(typeof(StageScript), "ClearGoal");

    /// <summary>
    /// Adds a tape goal at the given point to the stage's goal list and returns it.
    /// </summary>
    static GoalInstance Goal(StageScript stage, Vector3 at)
    {
        var goal = new GameObject("Goal").AddComponent<TapeInstance>();
        goal.transform.position = at;
        stage.Goals.Add(goal);
        return goal;
    }

    [Fact]
    public void BalancingFormulasChangeOnlyInCompetitivePlay()
    {
        _ = Host.Plugin;
        Host.Competitive(false);
        // With competitive mode off, the base values apply.
        Assert.Equal(5, GameGlobals.FinaleSpawnCount(3));
        Assert.Equal(3f, GameGlobals.MonsterBaseEndurance(2));
        Host.Competitive(true);
        Assert.Equal(6, GameGlobals.FinaleSpawnCount(3));
        Assert.Equal(4, GameGlobals.Goals_BookSpawnCount(3));
        Assert.Equal(5, GameGlobals.Goals_RitualItemsRequired(3));
        Assert.Equal(5, GameGlobals.Goals_RitualItemsSpawnCount(3));
        Assert.Equal(1, GameGlobals.ConsumibleSpawnCountByType(ConsumibleItems.Gadget));
        Assert.Equal(0, GameGlobals.ConsumibleSpawnCountByType(ConsumibleItems.None));
        // Fewer than four survivors count as four.
        Assert.Equal(6f, GameGlobals.MonsterBaseEndurance(2));
        // Five survivors raise the monster's base endurance to 7.
        Assert.Equal(7f, GameGlobals.MonsterBaseEndurance(5));
        Assert.Equal(0.48f, GameGlobals.MonsterEnduranceGainOnFlashAmount(1), 3);
        Assert.Equal(0f, GameGlobals.MonsterSkillCooldownFactor(6));
        Assert.Equal(8f, GameGlobals.SurvivorUseConsumibleItemDuration(ConsumibleItems.AirStrike));
        Assert.Equal(0f, GameGlobals.SurvivorUseConsumibleItemDuration(ConsumibleItems.RocketLauncher));
        Host.Competitive(false);
    }

    [Fact]
    public void GoalSpawnCountIsReplacedInEveryMode()
    {
        _ = Host.Plugin;
        Host.Competitive(false);
        int books = -1, rituals = -1;
        // GoalSpawnCount also fills books and rituals by ref; only the bounds of the ritual count
        // are checked.
        Assert.Equal(10, GameGlobals.GoalSpawnCount(1, GameModes.GotvFun, ref books, ref rituals));
        Assert.Equal(0, books);
        Assert.InRange(rituals, 1, 2);
        Assert.Equal(8, GameGlobals.GoalSpawnCount(6, GameModes.WhiteNoise2, ref books, ref rituals));
        Assert.Equal(4, books);
        Assert.InRange(rituals, 2, 3);
    }

    [Fact]
    public void StartGameResetsCatchesAndDecidesRanking()
    {
        // On each StartGame, Catches is reset to one zero per survivor (three here) and Cleared to
        // zero. Ranking is false while the monster is a bot, true once it is human, and false
        // again after survivor 1 also becomes a bot.
        StageScript stage = Host.Stage(GameModes.WhiteNoise2, false, false, true);
        Host.Plugin.Catches.Add(2);
        Host.Plugin.Cleared = 4;
        stage.StartGame();
        Assert.Equal(new[] { 0, 0, 0 }, Host.Plugin.Catches);
        Assert.Equal(0, Host.Plugin.Cleared);
        Assert.False(Host.Plugin.Ranking);
        stage.Monster.IsBot = false;
        stage.StartGame();
        Assert.True(Host.Plugin.Ranking);
        stage.Survivors[1].IsBot = true;
        stage.StartGame();
        Assert.False(Host.Plugin.Ranking);
    }

    [Fact]
    public void CompetitiveGoalClearTeleportsANearbyMonsterAndEndsAfterEight()
    {
        StageScript stage = Host.Stage(GameModes.WhiteNoise2, false, true);
        Host.Monster(stage);
        stage.StartGame();
        Host.Competitive(true);
        stage.Survivors[0].Data.SetAutoBalanceBoost(true);
        bool? reported = null;
        // The event's third argument reports whether the monster was close.
        stage.OnClearGoal += (survivor, goal, monsterClose) => reported = monsterClose;
        // The monster stands 5 units from the tape at the origin.
        stage.Monster.transform.position = new Vector3(5f, 0f, 0f);
        GoalInstance tape = Goal(stage, Vector3.zero);
        var bot = (SurvivorBotEntityMovement)stage.Survivors[1].Movement;
        // After three frames the bot has taken the new tape as its goal.
        Host.Frames(3);
        Assert.Equal(SurvivorBotEntityMovement.SurvivorStates.PathingGoal, bot.State);
        // Clear is called twice, yet only one goal is counted and one Stuck teleport of the nearby
        // monster is recorded.
        stage.Clear(stage.Survivors[0], tape);
        stage.Clear(stage.Survivors[0], tape);
        Assert.True(tape.IsCleared);
        Assert.Equal(new[] { MonsterData.TeleportReason.Stuck }, stage.Monster.Teleports);
        Assert.True(reported);
        Assert.Equal(1, stage.ClearedGoals);
        Assert.Equal(1, Host.Plugin.Cleared);
        Host.Frames(3);
        // Once the tape is cleared, the bot no longer paths to it.
        Assert.NotEqual(SurvivorBotEntityMovement.SurvivorStates.PathingGoal, bot.State);
        // Seven more goals far from the monster make eight in all. No further teleport is
        // recorded, and the finale starts instead of the stage ending.
        for (int i = 0; i < 7; i++) ClearGoal.Invoke(stage, new object[] { stage.Survivors[1], Goal(stage, new Vector3(50f, 0f, 0f)) });
        Assert.Single(stage.Monster.Teleports);
        Assert.True(stage.IsFinale);
        Assert.Null(stage.EndReason);

        StageScript classic = Host.Stage(GameModes.CLASSIC, false, true);
        Host.Monster(classic);
        // The same eight clears in CLASSIC end the stage as EscapedMonster, with no finale.
        for (int i = 0; i < 8; i++) ClearGoal.Invoke(classic, new object[] { classic.Survivors[0], Goal(classic, new Vector3(50f, 0f, 0f)) });
        Assert.Equal(StageScript.EndStageReasons.EscapedMonster, classic.EndReason);
        Assert.False(classic.IsFinale);
        Host.Competitive(false);
    }

    [Fact]
    public void CatchesAreCountedPerSurvivorUpToTwo()
    {
        StageScript stage = Host.Stage(GameModes.WhiteNoise2, false, false);
        stage.StartGame();
        // Three catches of one survivor count as 2 and leave that survivor dead; a further catch
        // adds nothing.
        for (int i = 0; i < 3; i++) stage.Survivors[1].Data.Catch();
        Assert.Equal(new[] { 0, 2 }, Host.Plugin.Catches);
        Assert.False(stage.Survivors[1].Data.IsAlive);
        stage.Survivors[1].Data.Catch();
        Assert.Equal(new[] { 0, 2 }, Host.Plugin.Catches);
    }

    [Fact]
    public void SurvivorRulesCompassBoostAndEmptyItemSlot()
    {
        StageScript stage = Host.Stage(GameModes.WhiteNoise2, false);
        SurvivorData data = stage.Survivors[0].Data;
        Assert.Equal(60f, data.CompassUseInterval);
        stage.GameMode = GameModes.CLASSIC;
        // In CLASSIC the interval is 90 and the auto-balance boost is refused.
        Assert.Equal(90f, data.CompassUseInterval);
        data.SetAutoBalanceBoost(true);
        Assert.False(data.AutoBalanceBoost);

        Host.Competitive(true);
        data.Catch();
        data.CurrentConsumibleItem = ConsumibleItems.Medkit;
        ConsumibleItems? used = null;
        data.OnUseConsumibleItem += item => used = item;
        // Using None while holding a Medkit still counts a use, raises the event with None and
        // empties the slot. Lives stay at 3 after the earlier catch.
        data.UsedConsumibleItem(ConsumibleItems.None);
        Assert.Equal(3, data.LivesLeft);
        Assert.Equal(1, data.UsedConsumibleItems);
        Assert.Equal(ConsumibleItems.None, used);
        Assert.Null(data.CurrentConsumibleItem);
        // Using a Medkit puts the survivor into the Healing state.
        data.UsedConsumibleItem(ConsumibleItems.Medkit);
        Assert.Equal(SurvivorData.SurvivorStates.Healing, data.State);
        Host.Competitive(false);
    }

    [Fact]
    public void MonsterSetupForcesNightmareBotsAndRetunesClassicTotems()
    {
        StageScript stage = Host.Stage(GameModes.CLASSIC, false);
        Host.Competitive(true);
        // shared enters with MultiplierPerTotem 0.05. Its MaxTotems and MultiplierPerTotemOverMax
        // must still be 0 afterwards, so the monster's copy carries the retuned values.
        var shared = new ReduceSurvivorStatPerTotemsPlaced { Id = "Nightmare2", MultiplierPerTotem = 0.05f };
        MonsterData monster = Host.Monster(stage,
            new TotemPerk { Id = "Withering" },
            new ChangeMonsterStatNearTotem { Id = "Minion" },
            shared,
            new MarkSurvivorsOnDetection { Id = "Telepathy" },
            new TotemPerk { Id = "Other", AllowInClassicMode = false });
        // Setting up a monster in competitive mode forces the stage difficulty to Nightmare.
        Assert.Equal(AIDifficulties.Nightmare, stage.Difficulty);
        var perks = monster.TotemPerks.Select(p => p.Perk).ToList();
        // Withering is replaced, not doubled.
        var withering = Assert.IsType<ChangeSurvivorStatNearTotem>(perks[0]);
        Assert.Equal((0.8f, SurvivorData.BuffedStats.Speed), (withering.Multiplier, withering.Stat));
        // Minion becomes an invisibility-per-totem perk.
        Assert.Equal(MonsterData.BuffedStats.Invisibility, Assert.IsType<IncreaseStatPerTotemsPlaced>(perks[1]).Stat);
        var kept = Assert.IsType<ReduceSurvivorStatPerTotemsPlaced>(perks[2]);
        Assert.Equal((1000, 0.05f), (kept.MaxTotems, kept.MultiplierPerTotemOverMax));
        // The shared definition keeps its values for later games.
        Assert.Equal((0, 0f), (shared.MaxTotems, shared.MultiplierPerTotemOverMax));
        // Telepathy becomes a sight-range reduction.
        Assert.Equal(SurvivorData.BuffedStats.SightRange, Assert.IsType<ReduceSurvivorStatPerTotemsPlaced>(perks[3]).Stats.Single());
        // Other, which is not allowed in classic mode, is left out, which leaves four perks.
        Assert.Equal(4, perks.Count);
        monster.SetAutoBalanceBoost(true);
        Assert.False(monster.AutoBalanceBoost);
        Host.Competitive(false);
    }

    [Fact]
    public void FlashbangStunsAVisibleMonsterNearbyAfterOneAndAHalfSeconds()
    {
        StageScript stage = Host.Stage(GameModes.WhiteNoise2, false);
        Host.Monster(stage);
        Host.Competitive(true);
        // The monster stands 3 units from the thrower at the origin.
        stage.Monster.transform.position = new Vector3(3f, 0f, 0f);
        var grenade = new GameObject("Flashbang");
        Rigidbody body = grenade.AddComponent<Rigidbody>();
        Flashbang flashbang = grenade.AddComponent<Flashbang>();
        flashbang.survivor = stage.Survivors[0];
        Host.Frames(1);
        // After one frame the grenade moves at about 9 or more, with 1% slack.
        Assert.True(body.velocity.magnitude >= 9f * 0.99f);
        // After 81 frames there is still no stun; by 101 frames the monster has been flashed by
        // the thrower.
        Host.Frames(80);
        Assert.False(stage.Monster.Data.IsFlashed);
        Host.Frames(20);
        Assert.Equal(new[] { stage.Survivors[0] }, stage.Monster.Data.FlashedBy);
        // Unity's overloaded == makes a destroyed object compare equal to null.
        Assert.True(grenade == null);
        Host.Competitive(false);
    }

    [Fact]
    public void CoordinatorSendsOneBotExploringAndTheOtherGroupingWhilePlaying()
    {
        // Two bots, a monster far away at x = 500 and a tape at x = 10. The bots stay idle until
        // StartGame.
        StageScript stage = Host.Stage(GameModes.WhiteNoise2, true, true);
        Host.Monster(stage);
        stage.Monster.transform.position = new Vector3(500f, 0f, 0f);
        Goal(stage, new Vector3(10f, 0f, 0f));
        var bots = stage.Survivors.Select(s => (SurvivorBotEntityMovement)s.Movement).ToArray();
        Host.Frames(3);
        Assert.All(bots, bot => Assert.Equal(SurvivorBotEntityMovement.SurvivorStates.Idle, bot.State));
        stage.StartGame();
        Host.Frames(3);
        // After the start, bot 0 paths to the tape and announces it in chat, while bot 1 groups on
        // bot 0's position.
        Assert.Equal(SurvivorBotEntityMovement.SurvivorStates.PathingGoal, bots[0].State);
        Assert.Equal(new Vector3(10f, 0f, 0f), bots[0].TargetPosition);
        Assert.Contains("Survivor0: I'm hearing a tape!", Host.Chat.Entries);
        Assert.Equal(SurvivorBotEntityMovement.SurvivorStates.Grouping, bots[1].State);
        Assert.Equal(stage.Survivors[0].transform.position, bots[1].LastAssignedPath.vectorPath.Last());
    }

    [Fact]
    public void CaughtSurvivorGetsTheNearestBotAsSavior()
    {
        // Two bots and a human at x = 6, with the monster at 4.5.
        StageScript stage = Host.Stage(GameModes.WhiteNoise2, true, true, false);
        Host.Monster(stage);
        stage.Monster.transform.position = new Vector3(4.5f, 0f, 0f);
        stage.StartGame();
        Host.Frames(2);
        // Catching the human survivor makes the bots pick a rescuer.
        stage.Monster.Data.CaughtSurvivor = stage.Survivors[2].Data;
        Host.Frames(2);
        // Survivor1, grouping at 2.5 units from the monster, is the pick over Survivor0 at 4.5;
        // the explorer goes on exploring.
        var savior = (SurvivorBotEntityMovement)stage.Survivors[1].Movement;
        Assert.Equal(SurvivorBotEntityMovement.SurvivorStates.PathingSavior, savior.State);
        Assert.True(savior.Sprint);
        Assert.Contains("Survivor1: Don't worry, I got this!", Host.Chat.Entries);
        Assert.Equal(SurvivorBotEntityMovement.SurvivorStates.PathingOther, ((SurvivorBotEntityMovement)stage.Survivors[0].Movement).State);
        // The rescuer follows the monster, and stops once the survivor is released.
        stage.Monster.transform.position = new Vector3(6f, 0f, 0f);
        Host.Frames(2);
        Assert.Equal(stage.Monster.transform.position, savior.LastAssignedPath.vectorPath.Last());
        // Releasing the survivor sends the rescuer back to grouping on survivor 0.
        stage.Monster.Data.CaughtSurvivor = null;
        stage.Monster.transform.position = new Vector3(9f, 0f, 0f);
        Host.Frames(3);
        Assert.Equal(SurvivorBotEntityMovement.SurvivorStates.Grouping, savior.State);
        Assert.Equal(stage.Survivors[0].transform.position, savior.LastAssignedPath.vectorPath.Last());
    }

    [Fact]
    public void BotsFleeAWeakenedMonsterReturnToTheirClaimAndRegroupWhenAPartnerDies()
    {
        StageScript stage = Host.Stage(GameModes.WhiteNoise2, true, true);
        Host.Monster(stage);
        stage.Monster.transform.position = new Vector3(500f, 0f, 0f);
        Goal(stage, new Vector3(10f, 0f, 0f));
        var bots = stage.Survivors.Select(s => (SurvivorBotEntityMovement)s.Movement).ToArray();
        stage.StartGame();
        Host.Frames(3);
        // A monster 5 units away that is losing endurance makes both bots flee; when it stops,
        // they go back to the tape and to grouping.
        stage.Monster.transform.position = new Vector3(5f, 0f, 0f);
        stage.Monster.Data.IsLosingEndurance = true;
        Host.Frames(3);
        Assert.All(bots, bot => Assert.Equal(SurvivorBotEntityMovement.SurvivorStates.Fleeing, bot.State));
        stage.Monster.Data.IsLosingEndurance = false;
        Host.Frames(3);
        Assert.Equal(SurvivorBotEntityMovement.SurvivorStates.PathingGoal, bots[0].State);
        Assert.Equal(SurvivorBotEntityMovement.SurvivorStates.Grouping, bots[1].State);
        // The explorer dies holding the only goal: its partner explores, and a full compass with
        // no goal left to claim is kept.
        while (stage.Survivors[0].Data.IsAlive) stage.Survivors[0].Data.Catch();
        // A zero interval is set on the partner's compass cooldown before the frames run.
        stage.Survivors[1].Data.CompassCooldown.Interval = 0f;
        Host.Frames(4);
        Assert.Equal(SurvivorBotEntityMovement.SurvivorStates.Grouping, bots[0].State);
        Assert.Equal(SurvivorBotEntityMovement.SurvivorStates.PathingOther, bots[1].State);
    }

    [Fact]
    public void FinaleSendsEachIdleBotToItsOwnKey()
    {
        StageScript stage = Host.Stage(GameModes.WhiteNoise2, true, true);
        Host.Monster(stage);
        stage.Monster.transform.position = new Vector3(500f, 0f, 0f);
        // The keys lie at -10 and 12. Bot 0 at 0 is nearer -10, and bot 1 at 3 is nearer 12, so
        // each takes its own key.
        foreach (float x in new[] { -10f, 12f })
        {
            stage.FinaleKeys.Add(new GameObject("Key").AddComponent<FinaleKeyInstance>());
            stage.FinaleKeys.Last().transform.position = new Vector3(x, 0f, 0f);
        }
        // The finale begins before StartGame.
        stage.BeginFinale(null);
        stage.StartGame();
        Host.Frames(3);
        var bots = stage.Survivors.Select(s => (SurvivorBotEntityMovement)s.Movement).ToArray();
        Assert.Equal((SurvivorBotEntityMovement.SurvivorStates.PathingGoal, new Vector3(-10f, 0f, 0f)), (bots[0].State, bots[0].TargetPosition));
        Assert.Equal((SurvivorBotEntityMovement.SurvivorStates.PathingGoal, new Vector3(12f, 0f, 0f)), (bots[1].State, bots[1].TargetPosition));
    }

    [Fact]
    public void CompetitiveCreatureBotsStartOnNightmare()
    {
        // A stage with no survivors. One competitive frame is enough for the creature bot to
        // record Nightmare as its starting difficulty.
        StageScript stage = Host.Stage(GameModes.WhiteNoise2);
        Host.Monster(stage);
        var bot = stage.Monster.gameObject.AddComponent<MonsterBotEntityMovement>();
        Host.Competitive(true);
        Host.Frames(1);
        Host.Competitive(false);
        Assert.Equal(AIDifficulties.Nightmare, bot.StartedAt);
    }
}
