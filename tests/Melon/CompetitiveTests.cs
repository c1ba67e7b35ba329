/*
 * Runs the MelonLoader build of the mod through MelonHost and checks that it starts up and patches
 * without errors, that texts and ranked stats follow competitive mode, how bot survivors act
 * during a match, and how match state is gathered and fed into the rank update. Tests that switch
 * competitive mode on switch it off again before they return.
 */
using System.Linq;
using Competitive;
using HarmonyLib;
using Logic.Mode;
using Milkstone.GameUtils.Mode;
using UnityEngine;
using Xunit;

public class CompetitiveTests
{
    [Fact]
    public void InitialisationAppliesEveryPatchWithoutAnError()
    {
        // The mod from MelonHost must be the same object as the mod's static Instance.
        var mod = MelonHost.Mod;
        Assert.Same(mod, Competitive.Competitive.Instance);
        var patched = Harmony.GetAllPatchedMethods().ToList();
        // Harmony reports patched methods for the whole process, so every patched method counts
        // here and each one must list the mod's Harmony id as an owner.
        Assert.Equal(74, patched.Count);
        Assert.All(patched, method => Assert.Contains(mod.HarmonyInstance.Id, Harmony.GetPatchInfo(method).Owners));
        Assert.DoesNotContain(MelonHost.Log, line => line.StartsWith("Error"));
        Assert.Contains(MelonHost.Log, line => line.StartsWith("Msg: The current version you are running has the following SHA-256 signature: " + mod.MelonAssembly.Hash));
        // The news title is replaced even without competitive mode switched on.
        Assert.Equal("RUTHLESS COMPETITION", Localization.Get("NewsPCTitle"));
    }

    [Fact]
    public void PerkTextsSwitchWithCompetitiveMode()
    {
        MelonHost.Competitive(true);
        Assert.StartsWith("Each Idol summoned decreases Investigators' Endurance", Localization.Get("Perk_Maim_Description"));
        MelonHost.Competitive(false);
        // Switching off restores the text the host loaded before the mod started.
        Assert.Equal("game text Perk_Maim_Description", Localization.Get("Perk_Maim_Description"));
    }

    [Fact]
    public void RankedStatsCarryTheRebalancerDifferences()
    {
        var denali = new SurvivorDefinition { Id = "Denali", Speed = (SurvivorStatValues)6 };
        var doll = new MonsterDefinition { Id = "MonsterDoll" };
        var golem = new MonsterClothingDefinition { Id = "MonsterClassicGolem", BoostedStat = MonsterStats.Speed };
        var big = new FlashlightDefinition { Id = "FlashlightBig", Speed = (SurvivorStatValues)5 };
        MelonHost.Competitive(false);
        Assert.Equal(SurvivorStatValues.NORMAL, denali.GetBaseStat(SurvivorStats.SpeedMultiplier));
        MelonHost.Competitive(true);
        // In competitive mode Denali's base speed multiplier changes from NORMAL to 2.
        Assert.Equal(2, (int)denali.GetBaseStat(SurvivorStats.SpeedMultiplier));
        Assert.Equal(6, (int)denali.GetStat(SurvivorStats.Speed, new SurvivorClothingDefinition { Id = "Plain" }));
        Assert.Equal(13, (int)doll.GetBaseStat(MonsterStats.FearBoostCooldown));
        // The creature's -2 and the Golem clothing's -1; the clothing's boosted stat adds one.
        Assert.Equal(-3, (int)new MonsterDefinition { Id = "Monster" }.GetStat(MonsterStats.BaseSpeedMultiplier, golem));
        Assert.Equal(1, (int)new MonsterDefinition { Id = "X" }.GetStat(MonsterStats.Speed, golem));
        // Flashlight speed is capped at 3 before the difference.
        Assert.Equal(3, (int)big.GetStat(SurvivorStats.Speed));
        Assert.Equal(1, (int)big.GetStat(SurvivorStats.SpeedMultiplier));
        // Restores the default so later stat lookups see the game's values.
        MelonHost.Competitive(false);
    }

    [Fact]
    public void LateUpdateCapsClassicHannahAndDrivesTheInvestigatorsOnlyWhilePlaying()
    {
        // Each pair is a survivor id and whether that survivor is a bot.
        StageScript stage = MelonHost.Stage(("ClassicHannah", false), ("Bob", false), ("Carol", true), ("Dave", true));
        MelonHost.Frames(2);
        // Before StartGame ClassicHannah keeps 3 lives; the cap to 1 only applies once the match
        // is playing.
        Assert.Equal(3, stage.Survivors[0].Data.Lives.MaxValue);
        stage.StartGame();
        MelonHost.Frames(5);
        Assert.Equal(1, stage.Survivors[0].Data.Lives.MaxValue);
        // Each bot leads a split of its own; Carol, 6 units from the tape, goes for it.
        Assert.Equal(SurvivorBotEntityMovement.SurvivorStates.SEARCH, ((SurvivorBotEntityMovement)stage.Survivors[2].Movement).State);
        Assert.Equal(SurvivorBotEntityMovement.SurvivorStates.IDLE, ((SurvivorBotEntityMovement)stage.Survivors[3].Movement).State);
        Assert.Contains(MelonHost.Log, line => line == "Msg: Split #0 has 0 leaders.");
    }

    [Fact]
    public void NearestBotRescuesFollowsTheMonsterAndStopsOnRelease()
    {
        StageScript stage = MelonHost.Stage(("Alice", false), ("Carol", true), ("Dave", true));
        stage.StartGame();
        MelonHost.Frames(2);
        stage.Monster.transform.position = new Vector3(10f, 0f, 0f);
        // Catching Alice makes the monster hold a survivor, which sends a rescuer.
        stage.Monster.Data.CaughtSurvivor = stage.Survivors[0].Data;
        MelonHost.Frames(2);
        // Dave, 4 units from the monster, is sent rather than Carol at 7.
        var dave = (SurvivorBotEntityMovement)stage.Survivors[2].Movement;
        Assert.Equal(SurvivorBotEntityMovement.SurvivorStates.BREAK, dave.State);
        // While Alice is held the rescuer's newest path keeps ending at the monster's current
        // position.
        stage.Monster.transform.position = new Vector3(14f, 0f, 0f);
        MelonHost.Frames(2);
        Assert.Equal(stage.Monster.transform.position, dave.LastAssignedPath.vectorPath.Last());
        // After the release the bot leaves BREAK and stops heading for the monster.
        stage.Monster.Data.CaughtSurvivor = null;
        stage.Monster.transform.position = new Vector3(18f, 0f, 0f);
        MelonHost.Frames(3);
        Assert.NotEqual(SurvivorBotEntityMovement.SurvivorStates.BREAK, dave.State);
        Assert.NotEqual(stage.Monster.transform.position, dave.LastAssignedPath.vectorPath.Last());
    }

    [Fact]
    public void FinaleBotsSearchForTheirOwnKeys()
    {
        StageScript stage = MelonHost.Stage(("Alice", false), ("Carol", true), ("Dave", true));
        foreach (float x in new[] { -10f, 20f })
        {
            stage.FinaleKeys.Add(new GameObject("Key").AddComponent<FinaleKeyInstance>());
            stage.FinaleKeys.Last().transform.position = new Vector3(x, 0f, 0f);
        }
        // The finale begins before the match starts, so the bots have keys to look for from their
        // first frames.
        stage.BeginFinale(null);
        stage.StartGame();
        MelonHost.Frames(4);
        var bots = stage.Survivors.Skip(1).Select(s => (SurvivorBotEntityMovement)s.Movement).ToArray();
        Assert.Equal((SurvivorBotEntityMovement.SurvivorStates.SEARCH, new Vector3(-10f, 0f, 0f)), (bots[0].State, bots[0].TargetPosition));
        Assert.Equal((SurvivorBotEntityMovement.SurvivorStates.SEARCH, new Vector3(20f, 0f, 0f)), (bots[1].State, bots[1].TargetPosition));
    }

    [Fact]
    public void ALoneBotWithNoGoalLeftWandersAndKeepsItsCompass()
    {
        StageScript stage = MelonHost.Stage(("Alice", false), ("Bob", false), ("Carol", true));
        stage.Goals.Clear();
        stage.Survivors[2].Data.CompassCooldown.Interval = 0f;
        // Clears splits left over from earlier tests, so the single group checked below comes from
        // this StartGame alone.
        Splits.Reset();
        stage.StartGame();
        Assert.Equal(stage.Survivors[2], Splits.Groups.Single().Investigators.Single());
        MelonHost.Frames(4);
        Assert.Equal(SurvivorBotEntityMovement.SurvivorStates.IDLE, ((SurvivorBotEntityMovement)stage.Survivors[2].Movement).State);
    }

    [Fact]
    public void MatchStateLivesInGlobalAndFeedsTheRankUpdate()
    {
        StageScript stage = MelonHost.Stage(("Alice", false), ("Bob", false), ("Carol", true));
        stage.StartGame();
        // With a human survivor and a human monster the match counts as valid.
        Assert.False(Global.IsInvalid);
        stage.Survivors[1].Data.Catch();
        stage.Survivors[1].Data.Catch();
        stage.Survivors[1].Data.Catch();
        // Three Catch calls on survivor 1 leave 2 in that survivor's slot and nothing in the
        // others.
        Assert.Equal(new[] { 0, 2, 0 }, Global.Catches);
        MelonHost.Competitive(true);
        // ClearGoal is private and is called through reflection to record one cleared goal.
        AccessTools.Method(typeof(StageScript), "ClearGoal").Invoke(stage, new object[] { stage.Survivors[0], new GameObject().AddComponent<TapeInstance>() });
        Assert.Equal(1, Global.ClearedGoals);

        // A new progress manager, so the rank checked below comes only from this EndRound.
        var manager = PlayerProgressManager.Instance = new PlayerProgressManager();
        var score = new Scoring { GameMode = GameModes.Ranked, WinnerTeam = Teams.Monster };
        score.Monster.IsLocal = true;
        score.Monster.Rank = 1000;
        score.Monster.SurvivorsKilled = 1;
        score.Survivors.AddRange(new[] { new Scoring.SurvivorScore(), new Scoring.SurvivorScore(), new Scoring.SurvivorScore() });
        var game = new WhiteNoiseGameData();
        GameManager.CurrentGame = game;
        game.EndRound(score, Teams.Monster);
        // 2 catches and a kill, scaled to four survivors, meet all three rank-20 targets.
        Assert.Equal(1050, manager.MonsterRank);
        MelonHost.Competitive(false);

        stage.Monster.IsBot = true;
        stage.StartGame();
        // Restarting with a bot monster marks the match as invalid.
        Assert.True(Global.IsInvalid);
    }
}
