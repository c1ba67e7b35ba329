/*
 * Tests for the balancing formulas, survivor and creature data, perk lists, flare gun and totems,
 * the finale teleport, the menu and lobby flow, experience, movement speeds and the compass. All
 * of them run through the mod loaded by MelonHost. Each test starts from MelonHost.Stage, which
 * sets the stage's mode to Ranked. Some expectations therefore hold without competitive mode,
 * while others are checked with MelonHost.Competitive switched on and compared against the values
 * with it off. Private members are reached through Harmony's AccessTools.
 */
using System.Linq;
using Competitive;
using HarmonyLib;
using Logic.Perks;
using Milkstone.Utils;
using UnityEngine;
using Xunit;

public class PatchTests
{
    [Fact]
    public void BalancingFormulas()
    {
        // Four survivors start the game and one is then removed from the list, so the formulas see
        // three present survivors while their argument still says four.
        StageScript stage = MelonHost.Stage(("A", false), ("B", false), ("C", false), ("D", false));
        stage.StartGame();
        stage.Survivors.RemoveAt(3);
        MelonHost.Competitive(false);
        // With competitive mode off, the base values apply: 6 finale spawns for four survivors and
        // a 0.7 wounded speed.
        Assert.Equal(6, GameGlobals.FinaleSpawnCount(4));
        Assert.Equal(0.7f, GameGlobals.SurvivorWoundedSpeed(new LimitedInt(0, 3, 0), 1f), 3);
        MelonHost.Competitive(true);
        // One of four survivors has left: 4 × 2 − 1 + 1 spawns, 4 × 2 − 1 picks.
        Assert.Equal(8, GameGlobals.FinaleSpawnCount(4));
        Assert.Equal(7, GameGlobals.FinalePickCount(4));
        // Under competitive rules, the wounded survivor keeps full speed for the same lives.
        Assert.Equal(1f, GameGlobals.SurvivorWoundedSpeed(new LimitedInt(0, 3, 0), 1f));
        MelonHost.Competitive(false);
        // These apply in every mode.
        Assert.Equal(1f, GameGlobals.SurvivorUseConsumibleItemDuration(ConsumibleItems.FUEL));
        Assert.Equal(4.5f, GameGlobals.SurvivorUseConsumibleItemDuration(ConsumibleItems.Medkit));
        Assert.Equal(1.5f, GameGlobals.MonsterSpeedMultiplier(SurvivorStatValues.Ten));
        // Stat value 7 maps to a 1.1 speed multiplier, compared to three decimals.
        Assert.Equal(1.1f, GameGlobals.SurvivorSpeedMultiplier((SurvivorStatValues)7), 3);
    }

    [Fact]
    public void RankedSurvivorIntervalsBoostAndBandages()
    {
        // Two humans and two bots. The stage is not started and competitive mode is never switched
        // on, so these values follow from the Ranked mode alone.
        StageScript stage = MelonHost.Stage(("A", false), ("B", false), ("C", true), ("D", true));
        SurvivorData data = stage.Survivors[0].Data;
        Assert.Equal(60f, data.CompassUseInterval);
        Assert.Equal(30f, data.GhostLightInterval);
        // Two living humans, 20 s each, at full battery.
        Assert.Equal(40f, data.LightstickInterval);
        // Auto-balance boost is refused in Ranked mode.
        data.SetAutoBalanceBoost(true);
        Assert.False(data.AutoBalanceBoost);

        // After one catch, a bandage leaves three lives, and the effectiveness set to 2 is not
        // changed by the use.
        data.Catch();
        data.ConsumibleItemEffectiveness = new Milkstone.Logic.Buffs.BuffedFloat(2f);
        data.UsedConsumibleItem(ConsumibleItems.BANDAGE);
        Assert.Equal(3, data.LivesLeft);
        Assert.Equal(2f, data.ConsumibleItemEffectiveness.Value);

        // Changing the stage mode on the same data changes the interval and allows the boost, so
        // these values are read from the mode on each call.
        stage.GameMode = GameModes.WhiteNoise2;
        Assert.Equal(90f, data.CompassUseInterval);
        data.SetAutoBalanceBoost(true);
        Assert.True(data.AutoBalanceBoost);
    }

    [Fact]
    public void RankedSurvivorPerksDropBigBoyAndElderAndRetuneAgilityAndDeaf()
    {
        // The SurvivorData is built with competitive mode off, yet its perks are already filtered
        // and retuned while the stage mode is Ranked.
        MelonHost.Stage();
        var agility = new Agility { Id = "Agility" };
        var deaf = new SurvivorStatModifier { Id = "Deaf" };
        var survivor = new SurvivorDefinition { Id = "Phil", Perks = { agility, new SurvivorPerk { Id = "BigBoy" }, deaf, new SurvivorPerk { Id = "Elder" } } };
        var data = new SurvivorData(null, new SurvivorClothingDefinition { Character = survivor }, null);
        Assert.Equal(new[] { "Agility", "Deaf" }, data.Perks.Select(p => p.Perk.Id));
        Assert.Equal((1.4f, 0.5f), (agility.Multiplier, deaf.Multiplier));
        // The gallery, by contrast, lists all four perks until competitive mode is switched on.
        Assert.Equal(4, new GalleryCharacterSkinHandler().GetCharacterPerks(survivor).Count);
        MelonHost.Competitive(true);
        Assert.Equal(new[] { "Agility", "Deaf" }, new GalleryCharacterSkinHandler().GetCharacterPerks(survivor).Select(p => p.Id));
        MelonHost.Competitive(false);
    }

    [Fact]
    public void FlareGunStunsInsteadOfTeleportingAndBotsHoldTotemsNearSurvivors()
    {
        StageScript stage = MelonHost.Stage(("A", false), ("B", false));
        MonsterData monster = stage.Monster.Data;
        MelonHost.Competitive(true);
        // ClearGoal is private, so it is invoked by reflection with survivor B and the stage's
        // tape. The flare gun teleport then records B as the one who flashed the monster and adds
        // no teleport.
        AccessTools.Method(typeof(StageScript), "ClearGoal").Invoke(stage, new object[] { stage.Survivors[1], stage.Goals[0] });
        monster.Teleport(new Vector3(1f, 0f, 0f), MonsterData.TeleportReason.FlareGun);
        Assert.Equal(new[] { stage.Survivors[1] }, monster.FlashedBy);
        Assert.Empty(monster.Teleports);
        // A Stuck teleport with no target position is still recorded.
        monster.Teleport(null, MonsterData.TeleportReason.Stuck);
        Assert.Equal(new[] { MonsterData.TeleportReason.Stuck }, monster.Teleports);

        // As a bot at x = 10, with survivors at 0 and 3, the creature places no totem; at x = 100
        // it places one.
        stage.Monster.IsBot = true;
        stage.Monster.transform.position = new Vector3(10f, 0f, 0f);
        monster.StartPlaceTotem();
        Assert.Equal(0, monster.TotemsPlaced);
        stage.Monster.transform.position = new Vector3(100f, 0f, 0f);
        monster.StartPlaceTotem();
        Assert.Equal(1, monster.TotemsPlaced);
        MelonHost.Competitive(false);
    }

    [Fact]
    public void FinaleTeleportSendsTheBotCreatureAfterTheSurvivorNearestThePortal()
    {
        // Survivors stand at 0, 3 and 6 and the portal at 7, so C, one unit away, is nearest; B is
        // four units away.
        StageScript stage = MelonHost.Stage(("A", false), ("B", false), ("C", false));
        stage.Monster.IsBot = true;
        var movement = stage.Monster.gameObject.AddComponent<MonsterBotEntityMovement>();
        stage.Monster.Movement = movement;
        stage.FinalePortal = new GameObject("Portal");
        stage.FinalePortal.transform.position = new Vector3(7f, 0f, 0f);
        stage.BeginFinale(null);
        // A Stuck teleport during the finale is what sends the bot creature after that survivor.
        stage.Monster.Data.Teleported(MonsterData.TeleportReason.Stuck);
        Assert.Same(stage.Survivors[2], movement.Following);
    }

    [Fact]
    public void MenusAndLobbyInRankedPlay()
    {
        MelonHost.Stage();
        PanelManager.Instance = new PanelManager();
        var manager = new GameObject("Network").AddComponent<MilkNetworkManager>();
        var local = new GameObject("Local").AddComponent<MilkNetworkPlayerBehaviour>();
        var team = local.gameObject.AddComponent<WhiteNoiseNetworkPlayerBehaviour>();
        team.CallCmdSelectTeam(Teams.Monster);
        local.readyToBegin = true;
        manager.LocalPlayer = local;
        var lobby = new GameObject("Lobby").AddComponent<MatchLobby>();

        // IsOutdated is set only around the ranked click. Ranked mode is still entered, but the
        // old play menu panel is shown.
        Global.IsOutdated = true;
        new GameObject("Play").AddComponent<PlayMenu>().RankedButtonClick();
        Global.IsOutdated = false;
        Assert.True(Localizer.Competitive);
        Assert.Equal("UI/Menu/PlayMenuOld", PanelManager.Instance.Current);
        // In ranked mode, selecting a character clears ready and the team pick and opens team
        // selection.
        lobby.SelectCharacter();
        Assert.False(local.readyToBegin);
        Assert.Null(team.SelectedTeam);
        Assert.Equal("UI/Menu/LobbySelectTeam", PanelManager.Instance.Current);
        // SetAsReady is private; calling it by reflection still leaves the player not ready.
        AccessTools.Method(typeof(MatchLobby), "SetAsReady").Invoke(lobby, null);
        Assert.False(local.readyToBegin);
        // The result screen's click leaves only the match lobby panel on the stack.
        new GameObject("Result").AddComponent<RankedResult>().Click();
        Assert.Equal(new object[] { "UI/Menu/MatchLobby" }, PanelManager.Instance.Panels);

        // Quick play switches competitive mode off again.
        new GameObject("Play").AddComponent<PlayMenu>().QuickPlayButtonClick();
        Assert.False(Localizer.Competitive);
        new GameObject("Main").AddComponent<MainMenu>().Back();
        Assert.Equal("UI/Menu/ExitConfirm", PanelManager.Instance.Current);
        // An unreachable version server is logged and still opens the play menu; the log line is
        // dropped so the start test's error check stays about the start.
        int logged = MelonHost.Log.Count;
        new GameObject("Main").AddComponent<MainMenu>().PlayButtonClick();
        Assert.Equal("UI/Menu/PlayMenu", PanelManager.Instance.Current);
        // The first line added since the count is the logged error.
        Assert.StartsWith("Error", MelonHost.Log[logged]);
        MelonHost.Log.RemoveRange(logged, MelonHost.Log.Count - logged);
    }

    [Fact]
    public void ExperienceStopsAtLevelOneThousandAndItsBarHides()
    {
        _ = MelonHost.Mod;
        var manager = PlayerProgressManager.Instance = new PlayerProgressManager();
        // 1100 and then 1200 take level 1 to 3, and the remaining 50 is kept as progress, so the
        // call reports a level-up. Adding 10 more reports none.
        Assert.True(manager.IncExperience(1100 + 1200 + 50));
        Assert.Equal((3, 50, 1), (manager.PlayerLevel, manager.LevelProgress, manager.PreviousPlayerLevel));
        Assert.False(manager.IncExperience(10));
        var tag = new GameObject("Tag").AddComponent<PlayerTag>();
        tag.LevelProgress = new GameObject("Bar").AddComponent<UIWidget>();
        // updateLocalLevel is private and is invoked by reflection to refresh the bar.
        AccessTools.Method(typeof(PlayerTag), "updateLocalLevel").Invoke(tag, null);
        Assert.True(tag.LevelProgress.gameObject.activeSelf);
        // level is private; setting it to 1000 reaches the cap, and the bar then hides.
        AccessTools.Field(typeof(PlayerProgressManager), "level").SetValue(manager, 1000);
        AccessTools.Method(typeof(PlayerTag), "updateLocalLevel").Invoke(tag, null);
        Assert.False(tag.LevelProgress.gameObject.activeSelf);
    }

    [Fact]
    public void RankedMovementSpeeds()
    {
        StageScript stage = MelonHost.Stage(("A", false));
        var movement = stage.Survivors[0].gameObject.AddComponent<EntityMovement>();
        // The creature's Speed of 1.2 and invisibility are set before the frame in which the
        // speeds are applied.
        stage.Monster.Data.Speed = 1.2f;
        stage.Monster.Data.IsInvisible = true;
        var creature = stage.Monster.gameObject.AddComponent<EntityMovement>();
        MelonHost.Competitive(true);
        MelonHost.Frames(1);
        MelonHost.Competitive(false);
        Assert.Equal((0.3f, 3.75f, 3f), (movement.FirstPerson.BackwardsMultiplier, movement.FirstPerson.RunningSpeed, movement.FirstPerson.WalkingSpeed));
        // The creature's walking speed is expected as 3 × 1.2 × 1.5 = 5.4, with sprint turned off.
        Assert.Equal(3f * 1.2f * 1.5f, creature.FirstPerson.WalkingSpeed, 3);
        Assert.False(creature.FirstPerson.EnableSprint);
    }

    [Fact]
    public void RankedCompassNarrowsWithInstinctOrExploration()
    {
        // Competitive mode is never switched on here; these values follow from the Ranked stage
        // mode.
        StageScript stage = MelonHost.Stage(("A", false));
        stage.Survivors[0].Data.CompassSlices = 4;
        stage.Survivors[0].Data.Exploration = new Milkstone.Logic.Buffs.BuffedFloat(3f);
        var compass = new GameObject("Compass").AddComponent<GameCompass>();
        MelonHost.Frames(1);
        // Four slices with Exploration 3 give a spread of 1/(4 × 1.5) = 1/6 and a ping lifetime of
        // 10.
        Assert.Equal((4, 1f / (4 * 1.5f), 10f), (compass.Slices, compass.Spread, compass.PingLifetime));
        stage.LocalCharacter = stage.Monster;
        stage.Monster.Data.Instinct = 5f;
        // A new compass is created after the local character changes, rather than reusing the
        // first one.
        var creatureCompass = new GameObject("Compass").AddComponent<GameCompass>();
        MelonHost.Frames(1);
        // With the monster local and Instinct 5, 3 slices and a spread of 1/(3 × 2) = 1/6 are
        // expected.
        Assert.Equal((3, 1f / (3 * 2f)), (creatureCompass.Slices, creatureCompass.Spread));
    }
}
