/*
 * Exercises the lobby, quick join, chat, level choice, play menu, HUDs, end screen and lobby tags
 * on small scenes built through Host. The constructor builds a new stage with one human survivor,
 * switches competitive mode off, installs new panel and progress managers, and wires a hosting
 * network manager, a lobby with two buttons, a local player on the survivor side and a server
 * behaviour. Each test then drives one flow and checks panels, labels or private server fields,
 * the fields read through Harmony's AccessTools. Static lists that tests fill, such as levels,
 * clothings, totems and hosted sessions, outlive the test instance, so those tests clear them
 * again before returning.
 */
using System.Collections.Generic;
using System.Linq;
using Competitive;
using HarmonyLib;
using Logic.Mode;
using Milkstone.Game.Network;
using Milkstone.GameUtils.Mode;
using UnityEngine;
using Xunit;

public class LobbyTests
{
    /// <summary>
    /// Filled by the constructor, which xUnit runs before every test, so no test sees another
    /// test's manager, player or server.
    /// </summary>
    MilkNetworkManager manager;
    MilkNetworkPlayerBehaviour local;
    WhiteNoiseNetworkServerBehaviour server;
    /// <summary>
    /// The lobby's children, read once after both buttons are parented to it; tests address them by
    /// index.
    /// </summary>
    List<GameObject> buttons;

    public LobbyTests()
    {
        // Host.Stage makes sure the plugin exists and resets the engine; with a single human
        // survivor, that survivor becomes the stage's local character.
        Host.Stage(GameModes.WhiteNoise2, false);
        // Competitive mode is global state, so it is switched off here in case an earlier test
        // left it on.
        Host.Competitive(false);
        PanelManager.Instance = new PanelManager();
        PlayerProgressManager.Instance = new PlayerProgressManager();
        manager = new GameObject("Network").AddComponent<MilkNetworkManager>();
        // IsHost picks the path the gallery handlers take; the client test sets it to false
        // partway through.
        manager.IsHost = true;
        // The game sends team picks from the lobby menu, whose host buttons follow each pick.
        var lobby = new GameObject("Lobby");
        foreach (string name in new[] { "Buttons/SelectCreature", "Buttons/SelectLevel" })
        {
            var button = new GameObject(name);
            button.AddComponent<UIButton>();
            button.AddComponent<UILabel>();
            button.transform.SetParent(lobby.transform);
        }
        // The lobby is built before the local player picks a side, so the survivor pick below
        // already reaches its buttons.
        lobby.AddComponent<MatchLobby>();
        buttons = lobby.transform.children.Select(c => c.gameObject).ToList();
        // The manager must already exist here, because Player adds to its PlayerList and sends the
        // team pick.
        local = Player(0, Teams.Survivors);
        local.isLocalPlayer = true;
        manager.LocalPlayer = local;
        // The server behaviour keeps the coop monster picks and the level, which the tests read
        // back.
        server = new GameObject("Server").AddComponent<WhiteNoiseNetworkServerBehaviour>();
        manager.ServerBehaviour = server;
    }

    /// <summary>
    /// Adds a network player in the given slot to the manager's list and, when a team is given,
    /// sends the pick through the game's own command; null leaves the player on no side.
    /// </summary>
    MilkNetworkPlayerBehaviour Player(byte slot, Teams? team)
    {
        var player = new GameObject("Player" + slot).AddComponent<MilkNetworkPlayerBehaviour>();
        player.slot = slot;
        var behaviour = player.gameObject.AddComponent<WhiteNoiseNetworkPlayerBehaviour>();
        manager.PlayerList.Add(player);
        if (team != null) behaviour.CallCmdSelectTeam(team.Value);
        return player;
    }

    /// <summary>
    /// Writes into the progress manager the constructor installed, so unlocks never carry over from
    /// one test to the next.
    /// </summary>
    static void Unlock(string id) => PlayerProgressManager.Instance.Unlocked.Add(id);

    [Fact]
    public void HostPicksTheCreatureCharacterSkinAndTotemForTheCoopMonster()
    {
        // With the local player on no side, the host picks on behalf of the coop monster.
        local.GetComponent<WhiteNoiseNetworkPlayerBehaviour>().ClearTeam();
        var creature = new MonsterDefinition { Id = "Slenderman", Team = Teams.Monster };
        var gallery = new LobbyGalleryHandler { Team = Teams.Monster };
        gallery.Items.Add(creature);
        // Index 0 takes the pick back (see the end of this test), so the single creature sits at
        // index 1; while it is still locked it is only recorded as Locked.
        gallery.OnSelect(1);
        Assert.Same(creature, gallery.Locked);
        Unlock("Slenderman");
        // Once it is unlocked the same pick is saved, and the skin gallery becomes the current
        // panel.
        gallery.OnSelect(1);
        Assert.Same(creature, gallery.Saved);
        var skins = Assert.IsType<LobbySkinGalleryHandler>(((GalleryListMenu)PanelManager.Instance.Current).Handler);

        var skin = new MonsterClothingDefinition { Id = "Skin", Team = Teams.Monster, Character = creature };
        skins.Items.Add(skin);
        Unlock("Skin");
        // Skins start at index 0; the saved skin is also written into the server's private
        // coopMonsterClothing, and the totem gallery opens next.
        skins.OnSelect(0);
        Assert.Same(skin, skins.Quoted);
        Assert.Same(skin, AccessTools.Field(typeof(WhiteNoiseNetworkServerBehaviour), "coopMonsterClothing").GetValue(server));
        var totems = Assert.IsType<LobbyTotemHandler>(((GalleryListMenu)PanelManager.Instance.Current).Handler);

        var totem = new TotemDefinition { Id = "Idol" };
        totems.Items.Add(totem);
        Unlock("Idol");
        // The second argument is the totem's skin index; the pair is saved, the totem goes to the
        // server's coopTotem, and the menu returns to the match lobby.
        totems.OnSelect(1, 2);
        Assert.Equal((totem, 2), (totems.Saved, totems.SavedSkin));
        Assert.Same(totem, AccessTools.Field(typeof(WhiteNoiseNetworkServerBehaviour), "coopTotem").GetValue(server));
        Assert.Equal("UI/Menu/MatchLobby", PanelManager.Instance.Current);

        gallery.OnSelect(0);
        Assert.Null(gallery.Saved);
    }

    [Fact]
    public void AMonsterPlayerOrAClientPicksAsTheGameDoes()
    {
        // On the monster side the game's own selection runs instead: the locked creature opens no
        // follow-up panel.
        local.GetComponent<WhiteNoiseNetworkPlayerBehaviour>().CallCmdSelectTeam(Teams.Monster);
        var creature = new MonsterDefinition { Id = "Locked" };
        var gallery = new LobbyGalleryHandler { Team = Teams.Monster };
        gallery.Items.Add(creature);
        gallery.OnSelect(0);
        Assert.Null(PanelManager.Instance.Current);
        // As a client, an unlocked totem pick still never reaches the server's coopTotem.
        manager.IsHost = false;
        var totems = new LobbyTotemHandler();
        totems.Items.Add(new TotemDefinition { Id = "Idol" });
        Unlock("Idol");
        totems.OnSelect(1, 0);
        Assert.Null(AccessTools.Field(typeof(WhiteNoiseNetworkServerBehaviour), "coopTotem").GetValue(server));
    }

    [Fact]
    public void CreatureButtonHidesOnceSomeoneTakesTheSurvivorSide()
    {
        // The local player is on the survivor side from the constructor, so the first button is
        // hidden and the second shows "Select Creature".
        Assert.False(buttons[0].activeSelf);
        Assert.True(buttons[1].activeSelf);
        Assert.Equal("Select Creature", buttons[1].GetComponent<UILabel>().text);
        // Moving to the monster side shows the first button again.
        local.GetComponent<WhiteNoiseNetworkPlayerBehaviour>().CallCmdSelectTeam(Teams.Monster);
        Assert.True(buttons[0].activeSelf);
    }

    [Fact]
    public void StartGameFillsTheCoopMonsterSlotFromTheServerOrAtRandom()
    {
        var clothing = new MonsterClothingDefinition { Id = "Random", Team = Teams.Monster };
        CharacterManager.Clothings.Add(clothing);
        CharacterManager.Totems.Add(new TotemDefinition { Id = "Random" });
        var totem = new TotemDefinition { Id = "Coop" };
        // The server's coop totem and skin go into the monster entry. The clothing is drawn from
        // CharacterManager.Clothings, which holds one item here, so the random pick is known in
        // advance.
        server.SelectCoopTotem(totem, 1);
        var info = new StartGameMessage();
        // Slot 100 matches the stage's bot monster; the survivor entry in slot 1 must come out
        // without clothing.
        info.SpawnList.Add(new PlayerSpawnData(100, 1000, null, null, 0, Teams.Monster, 0));
        info.SpawnList.Add(new PlayerSpawnData(1, 1000, null, null, 0, Teams.Survivors, 1));
        manager.StartGame(info);
        Assert.Same(info, manager.Started);
        Assert.Same(clothing, info.SpawnList[0].Clothing);
        Assert.Equal((totem, 1), (info.SpawnList[0].Totem, info.SpawnList[0].TotemSkin));
        Assert.Null(info.SpawnList[1].Clothing);
        // These CharacterManager lists are static and would otherwise feed random picks in later
        // tests.
        CharacterManager.Clothings.Clear();
        CharacterManager.Totems.Clear();
    }

    [Fact]
    public void RankedSurvivorQuickJoinFindsJoinsAndAsksForTheSurvivorSide()
    {
        LevelDefinitionManager.Levels.Add(new LevelDefinition { Id = "Asylum" });
        var session = new AvailableSession { UniqueId = "A", SessionState = SessionState.Lobby };
        // The property keys and values are set as the quick join expects them for a ranked lobby;
        // the test does not depend on their meaning beyond that match.
        foreach (var (key, value) in new[] { (0, 90), (1, 1), (2, 0), (3, 0), (4, 0), (6, (int)GameModes.Ranked) }) session.SessionProperties[key] = value;
        NetworkInterface.Instance.Hosted.Add(session);
        local.GetComponent<WhiteNoiseNetworkPlayerBehaviour>().ClearTeam();
        var go = new GameObject("QuickJoin");
        go.AddComponent<UILabel>();
        var script = go.AddComponent<QuickJoinScript>();
        script.Join(Teams.Survivor, GameModes.Ranked);
        // Joining runs over several frames, so the engine is ticked before anything is checked.
        Host.Frames(5);
        Assert.Equal(1, session.Members);
        Assert.True(manager.VoiceStarted);
        Assert.Equal("Asylum", server.Level.Id);
        Assert.Equal(Teams.Survivors, local.GetComponent<WhiteNoiseNetworkPlayerBehaviour>().SelectedTeam);
        Assert.Equal(Teams.Survivors, script.Selected);
        Assert.Equal("UI/Menu/LobbyCountdown", PanelManager.Instance.Current);

        // With no open session it says so and goes back to the main menu.
        NetworkInterface.Instance.Hosted.Clear();
        script.Join(Teams.Survivor, GameModes.Ranked);
        Host.Frames(5);
        Assert.StartsWith("NO MATCHES FOUND", PanelManager.Instance.Messages.Last());
        // A ranked join with no side asks the game's own join for the creature side.
        NetworkInterface.Instance.Hosted.Add(session);
        script.Join(null, GameModes.Ranked);
        Host.Frames(5);
        Assert.Equal(Teams.Monster, script.Selected);
        // A player not allowed online sessions gets the panel closed and joins nothing.
        var gamer = (Milkstone.Game.SignedInGamer)Milkstone.Game.PlatformInterface.Instance.Gamers[0];
        // Member and message counts are taken first, so the check can show that this join added
        // neither.
        gamer.AllowOnlineSessions = false;
        int members = session.Members, messages = PanelManager.Instance.Messages.Count;
        script.Join(Teams.Survivor, GameModes.Ranked);
        Host.Frames(5);
        // Restored before the assertion, so a failed check cannot leave online sessions blocked
        // for later tests.
        gamer.AllowOnlineSessions = true;
        Assert.Equal((members, messages), (session.Members, PanelManager.Instance.Messages.Count));
        NetworkInterface.Instance.Hosted.Clear();
        LevelDefinitionManager.Levels.Clear();
    }

    [Fact]
    public void CompetitiveChatHidesSurvivorsFromTheMonsterAndFarSurvivors()
    {
        // Two human survivors; survivor 0 is the local character at the origin and survivor 1
        // starts 2 units along x.
        StageScript stage = Host.Stage(GameModes.WhiteNoise2, false, false);
        Host.Monster(stage);
        var chat = new WhiteNoiseNetworkLogic();
        var speaker = new GameObject("P1").AddComponent<MilkNetworkPlayerBehaviour>();
        // Slot 1 matches survivor 1's PlayerSlot, so the speaker's distance is taken from that
        // survivor.
        speaker.slot = 1;
        Host.Competitive(true);
        // At 10 units the local survivor still gets the message; at 20 it is dropped.
        stage.Survivors[1].transform.position = new Vector3(10f, 0f, 0f);
        chat.AddChatEntry(WhiteNoiseNetworkLogic.ChatMsgTypes.GeneralChat, speaker, "near");
        stage.Survivors[1].transform.position = new Vector3(20f, 0f, 0f);
        chat.AddChatEntry(WhiteNoiseNetworkLogic.ChatMsgTypes.GeneralChat, speaker, "far");
        // With the monster as local character, survivor chat is hidden.
        stage.LocalCharacter = stage.Monster;
        chat.AddChatEntry(WhiteNoiseNetworkLogic.ChatMsgTypes.GeneralChat, speaker, "to monster");
        Host.Competitive(false);
        // Outside competitive mode the message is shown whatever the distance.
        chat.AddChatEntry(WhiteNoiseNetworkLogic.ChatMsgTypes.GeneralChat, speaker, "unranked");
        // Entries are stored as "slot: text", and only the near message and the unranked message
        // pass.
        Assert.Equal(new[] { "1: near", "1: unranked" }, chat.Entries);
    }

    [Fact]
    public void CompetitiveNullLevelBecomesARandomLevel()
    {
        LevelDefinitionManager.Levels.Add(new LevelDefinition { Id = "Forest" });
        // Outside competitive mode a null level stays null.
        server.SetLevel(null);
        Assert.Null(server.Level);
        Host.Competitive(true);
        // The game's own RandomLevel gives null here, yet the competitive SetLevel(null) still
        // ends on Forest, the only listed level.
        Assert.Null(LevelDefinitionManager.RandomLevel);
        server.SetLevel(null);
        Assert.Equal("Forest", server.Level.Id);
        Host.Competitive(false);
        LevelDefinitionManager.Levels.Clear();
    }

    [Fact]
    public void PlayMenuLeavesCompetitiveModeAndAnOutdatedPluginGetsTheOldMenu()
    {
        var menu = new GameObject("PlayMenu").AddComponent<PlayMenu>();
        Host.Competitive(true);
        // Quick play leaves competitive mode and opens the quick-play panel.
        menu.QuickPlayButtonClick();
        Assert.False(Localizer.Competitive);
        Assert.Equal("UI/Menu/QuickPlay", PanelManager.Instance.Current);
        // Plugin is shared by the whole run, so Outdated is reset right after the click.
        Host.Plugin.Outdated = true;
        menu.RankedButtonClick();
        Host.Plugin.Outdated = false;
        // Panels holds the opened panels in order; the ranked button opened the old play menu.
        Assert.Equal(new object[] { "UI/Menu/QuickPlay", "UI/Menu/PlayMenuOld" }, PanelManager.Instance.Panels);
        new GameObject("Result").AddComponent<RankedResult>().Click();
        // The ranked result click leaves only the main menu open.
        Assert.Equal(new object[] { "UI/Menu/MainMenu" }, PanelManager.Instance.Panels);
    }

    [Fact]
    public void CompetitiveHudsCountDownGoalsAndKeysAndPickTheAmbience()
    {
        // Four human survivors; the monster's data is set before StartGame.
        StageScript stage = Host.Stage(GameModes.WhiteNoise2, false, false, false, false);
        Host.Monster(stage);
        stage.StartGame();
        var hud = new GameObject("TapeHud");
        hud.AddComponent<UIWidget>();
        TapeHud tape = hud.AddComponent<TapeHud>();
        tape.ValueLabel = hud.AddComponent<UILabel>();
        tape.TextLabel = new GameObject("Text").AddComponent<UILabel>();
        var jukebox = new GameObject("Jukebox").AddComponent<JukeboxScript>();
        var ambience = new GameObject("Ambience").AddComponent<GameAmbienceClassic>();
        ambience.AmbienceProgression = new[] { "a0", "a1", "a2", "a3", "a4" };
        Host.Competitive(true);
        // ClearGoal is private and is called through reflection once per goal, four times in all,
        // with a new goal each time.
        for (int i = 0; i < 4; i++) AccessTools.Method(typeof(StageScript), "ClearGoal").Invoke(stage, new object[] { stage.Survivors[0], new GameObject().AddComponent<GoalInstance>() });
        // A frame must run before the HUD and jukebox show the change.
        Host.Frames(1);
        Assert.Equal("4", tape.ValueLabel.text);
        Assert.Equal("game text FindClues", tape.TextLabel.text);
        Assert.Equal("a2", jukebox.Playing);
        // BeginFinale is private too; once one finale key is picked the tape HUD switches from
        // clue text to PerformRitual.
        AccessTools.Method(typeof(StageScript), "BeginFinale").Invoke(stage, new object[] { null });
        stage.FinaleKeys.Add(new GameObject().AddComponent<FinaleKeyInstance>());
        stage.FinaleKeys[0].IsPicked = true;
        Host.Frames(1);
        Assert.Equal("4", tape.ValueLabel.text);
        Assert.Equal("PerformRitual", tape.TextLabel.text);
        Host.Competitive(false);
    }

    [Fact]
    public void EndScreenListsTheLocalSurvivorsBonuses()
    {
        var score = new Scoring { GameMode = GameModes.WhiteNoise2, WinnerTeam = Teams.Survivors };
        score.Survivors.Add(new Scoring.SurvivorScore { IsLocal = true, Survived = true, PickedTapesScore = 100, LightsticksThrown = 2 });
        score.Survivors.Add(new Scoring.SurvivorScore { Survived = true, PickedTapesScore = 50 });
        var game = new WhiteNoiseGameData();
        AccessTools.Field(typeof(WhiteNoiseGameData), "lastRoundScore").SetValue(game, score);
        GameManager.CurrentGame = game;
        var screen = new GameObject("EndGame").AddComponent<EndGameProgress>();
        screen.EventsLabel = new GameObject("Events").AddComponent<UILabel>();
        // 200 frames are enough for the screen to add every event line and report that it has
        // finished.
        Host.Frames(200);
        // Both survivors' clue scores appear, split into the local survivor's (100) and the other
        // survivor's (50).
        Assert.Equal("ScoreVictory +750\nScoreNoCompass +1000\nScoreNoShouts +200\nScoreSurvived +250\nScoreSurvivedTeam +500\nScoreYourClues +100\nScoreOtherClues +50\n", screen.EventsLabel.text);
        Assert.True(screen.FinishedEvents);

        // With no current game the screen finishes after one frame and leaves the label empty.
        GameManager.CurrentGame = null;
        var empty = new GameObject("EndGame").AddComponent<EndGameProgress>();
        empty.EventsLabel = new GameObject("Events").AddComponent<UILabel>();
        Host.Frames(1);
        Assert.True(empty.FinishedEvents);
        Assert.Equal("", empty.EventsLabel.text);
    }

    [Fact]
    public void CompetitiveLobbyTagHidesAndShowsRankProgressAndPing()
    {
        var go = local.gameObject;
        go.AddComponent<UIWidget>();
        local.IsHost = true;
        // A round trip of 0.08 shows as 40 in the ping label.
        local.ServerRTT = 0.08f;
        var tag = go.AddComponent<LobbyPlayerTag>();
        tag.Level = new GameObject("Level").AddComponent<UILabel>();
        tag.PingLabel = new GameObject("Ping").AddComponent<UILabel>();
        tag.IconLabel = new GameObject("Icons").AddComponent<UILabel>();
        Host.Competitive(true);
        // Competitive mode is switched off before the assertions, with no frame in between, so the
        // tag still holds what the competitive frame set and a failed check cannot leave the mode
        // on.
        Host.Frames(1);
        Host.Competitive(false);
        Assert.Equal(0f, go.GetComponent<UIWidget>().alpha);
        Assert.Equal("[0 / 3] Rank 20", tag.Level.text);
        Assert.Equal(" {Random} {Survivor} {PingGood}", tag.IconLabel.text);
        Assert.Equal("40", tag.PingLabel.text);
        Assert.True(tag.Online);
    }
}
