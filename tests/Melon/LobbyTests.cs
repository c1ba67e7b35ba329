/*
 * Tests for the lobby, chat, gallery, character preview and finale highlight code, run through the
 * mod that MelonHost loads. Each test builds its scene from MelonHost.Stage and plain GameObjects.
 * It turns competitive mode on with MelonHost.Competitive(true) only around the calls under test,
 * and turns it off again before the test ends, because that switch is process-wide. Player is the
 * shared builder for lobby players: it gives each one a slot and a team behaviour and registers it
 * in the network manager's PlayerList, which is where the readiness check and the preview find
 * players.
 */
using System.Collections.Generic;
using System.Linq;
using Competitive;
using HarmonyLib;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

public class LobbyTests
{
    /// <summary>
    /// Builds a lobby player on its own GameObject with the given slot and a team behaviour. When
    /// team is not null it picks that team through CallCmdSelectTeam. The player is then appended
    /// to manager.PlayerList, so CheckReadyToBegin and LobbyPlayerPreview can see it.
    /// </summary>
    static MilkNetworkPlayerBehaviour Player(MilkNetworkManager manager, byte slot, Teams? team)
    {
        var player = new GameObject("Player" + slot).AddComponent<MilkNetworkPlayerBehaviour>();
        player.slot = slot;
        var behaviour = player.gameObject.AddComponent<WhiteNoiseNetworkPlayerBehaviour>();
        // team is nullable so a player can be left with no pick; only a non-null value is sent as
        // a team selection.
        if (team != null) behaviour.CallCmdSelectTeam(team.Value);
        manager.PlayerList.Add(player);
        return player;
    }

    [Fact]
    public void CountdownStartsOnlyWithBothSidesReadyAndEveryConnectionSeated()
    {
        MelonHost.Stage();
        var manager = new GameObject("Network").AddComponent<MilkNetworkManager>();
        var lobby = new GameObject("Lobby").AddComponent<MatchLobby>();
        // The countdown component only needs to exist in the scene; its effect is read through
        // lobby.CountingDown.
        new GameObject("Countdown").AddComponent<LobbyCountdown>();
        var survivor = Player(manager, 0, Teams.Survivors);
        survivor.readyToBegin = true;
        // Competitive mode is switched on while only the survivor side is ready, so the first
        // check already runs under ranked rules and must fail.
        MelonHost.Competitive(true);
        Assert.False(manager.CheckReadyToBegin());
        var creature = Player(manager, 1, Teams.Monster);
        creature.readyToBegin = true;
        // The server is marked active and its connection list emptied, so the number of seated
        // connections is set by the test alone.
        NetworkServer.active = true;
        NetworkServer.connections.Clear();
        NetworkServer.connections.Add(new NetworkConnection());
        // Both sides are ready but only one connection is seated for two players, so the check
        // still fails.
        Assert.False(manager.CheckReadyToBegin());
        // A second connection matches the two ready players. The check now passes, sets
        // ReadyToBegin and starts the lobby countdown.
        NetworkServer.connections.Add(new NetworkConnection());
        Assert.True(manager.CheckReadyToBegin());
        Assert.True(manager.ReadyToBegin);
        Assert.True(lobby.CountingDown);
        // Both global switches are reset so the next test starts with competitive mode off and no
        // active server.
        MelonHost.Competitive(false);
        NetworkServer.active = false;
    }

    [Fact]
    public void StartGameSeatsSurvivorsRoundTheFourSpawnPoints()
    {
        MelonHost.Stage();
        var manager = new GameObject("Network").AddComponent<MilkNetworkManager>();
        var message = new StartGameMessage();
        // Six players in slots 0 to 5, all survivors except slot 2, which is the monster. Each
        // character is also added to the shared CharacterManager.Characters list.
        for (int i = 0; i < 6; i++)
        {
            var character = new SurvivorDefinition { Id = "S" + i };
            CharacterManager.Characters.Add(character);
            message.SpawnList.Add(new PlayerSpawnData((byte)i, 1000, new SurvivorClothingDefinition { Character = character }, null, 0, i == 2 ? Teams.Monster : Teams.Survivors, 3));
        }
        MelonHost.Competitive(true);
        manager.StartGame(message);
        MelonHost.Competitive(false);
        // CharacterManager.Characters is shared by every test, so the six test characters are
        // removed again.
        CharacterManager.Characters.Clear();
        // The same message object is expected in Started, and the spawn points are then read back
        // from that message's own list.
        Assert.Same(message, manager.Started);
        // In list order the survivors at indexes 0, 1, 3, 4 and 5 get points 0, 1, 2 and 3, and
        // the fifth wraps back to 0. The monster at index 2 gets 3.
        Assert.Equal(new byte[] { 0, 1, 3, 2, 3, 0 }, message.SpawnList.Select(s => s.SpawnPoint));
    }

    [Fact]
    public void CompetitiveChatAndGalleryStats()
    {
        // Two human survivors; the monster is then made the local character before the chat
        // entries are added.
        StageScript stage = MelonHost.Stage(("A", false), ("B", false));
        var chat = new WhiteNoiseNetworkLogic();
        var speaker = new GameObject("P1").AddComponent<MilkNetworkPlayerBehaviour>();
        speaker.slot = 1;
        stage.LocalCharacter = stage.Monster;
        MelonHost.Competitive(true);
        // Under competitive rules, with the monster local, the CHAT entry is dropped and the
        // GeneralChat entry is kept. Entries are recorded as the speaker's slot, a colon and the
        // text.
        chat.AddChatEntry(WhiteNoiseNetworkLogic.ChatMsgTypes.CHAT, speaker, "hidden");
        chat.AddChatEntry(WhiteNoiseNetworkLogic.ChatMsgTypes.GeneralChat, speaker, "other channel");

        var gallery = new LobbyGalleryHandler();
        // Speed is set from the raw enum value 4 so the test can read the same number back from
        // the first stat.
        gallery.Items.Add(new SurvivorDefinition { Id = "Denali", Speed = (SurvivorStatValues)4 });
        var stats = gallery.GetSelectedStats(0);
        MelonHost.Competitive(false);
        Assert.Equal(new[] { "1: other channel" }, chat.Entries);
        // The seven stats are expected in a fixed order, with Speed first.
        Assert.Equal(new[] { "Speed", "Endurance", "Exploration", "Flashlight", "Bravery", "Stealth", "Vitality" }, stats.Select(s => s.Name));
        Assert.Equal(4, (int)stats[0].Value);
    }

    [Fact]
    public void CreaturePreviewShowsTheRandomModelForAnUnpickedCreature()
    {
        MelonHost.Stage();
        var manager = new GameObject("Network").AddComponent<MilkNetworkManager>();
        var creature = Player(manager, 1, Teams.Monster);
        creature.Gamer = new Milkstone.Game.SignedInGamer { Gamertag = "Hunter" };
        // The random creature preview is registered in Resources.Assets under this path before the
        // preview component runs.
        Resources.Assets["Characters/RandomMonsterPreview"] = new GameObject("RandomMonsterPreview");
        var slot = new GameObject("Slot").AddComponent<LobbyPlayerPreview>();
        // The fields the preview reads are not public, so Harmony's AccessTools sets each one by
        // name before the first frame.
        foreach (var (field, value) in new (string, object)[] {
            ("team", Teams.Monster), ("placeholder", new GameObject("Placeholder")), ("nameTargetTransform", new GameObject("Name")),
            ("lobbyPlayerNameLabel", new GameObject("NameLabel").AddComponent<UILabel>()), ("lobbyPlayerDetailsLabel", new GameObject("Details").AddComponent<UILabel>()) })
            AccessTools.Field(typeof(LobbyPlayerPreview), field).SetValue(slot, value);
        MelonHost.Competitive(true);
        // One frame ticks the engine and runs the mod's late update; the preview instance exists
        // after it.
        MelonHost.Frames(1);
        MelonHost.Competitive(false);
        var preview = (GameObject)AccessTools.Field(typeof(LobbyPlayerPreview), "previewInstance").GetValue(slot);
        // The creature player has picked no character, so the random model is expected, parented
        // under the slot, with the gamer tag shown on the name label.
        Assert.Equal("RandomMonsterPreview", preview.name);
        Assert.Same(slot.transform, preview.transform.parent);
        // The scale is compared to five decimal places.
        Assert.Equal(1.1428572f, preview.transform.localScale.x, 5);
        Assert.Equal("Hunter", ((UILabel)AccessTools.Field(typeof(LobbyPlayerPreview), "lobbyPlayerNameLabel").GetValue(slot)).text);
    }

    [Fact]
    public void FinaleCamerasTurnHighlightsOff()
    {
        StageScript stage = MelonHost.Stage(("A", false));
        stage.StartGame();
        // The finale begins before FinalePortal is assigned, and both highlights are turned on
        // after that, so only the camera updates below can clear them.
        stage.BeginFinale(null);
        stage.FinalePortal = new GameObject("Portal");
        var portal = stage.FinalePortal.AddComponent<HighlighterHelper>();
        portal.ConstantOn(Color.green, 0f);
        var survivorHighlight = stage.Survivors[0].gameObject.AddComponent<HighlighterHelper>();
        survivorHighlight.ConstantOn(Color.green, 0f);
        // Survivor A stands at the origin, so the monster is placed 2 units from it.
        stage.Monster.transform.position = new Vector3(2f, 0f, 0f);
        MelonHost.Competitive(true);
        // PlayerCameraEffects.Update is public, but MonsterCameraEffects.Update is not, so the
        // second one is invoked by reflection.
        new GameObject("Camera").AddComponent<PlayerCameraEffects>().Update();
        AccessTools.Method(typeof(MonsterCameraEffects), "Update").Invoke(new GameObject("MonsterCamera").AddComponent<MonsterCameraEffects>(), null);
        MelonHost.Competitive(false);
        // After both camera updates under competitive rules, neither the portal nor the survivor
        // has an outline left.
        Assert.Null(portal.Outline);
        Assert.Null(survivorHighlight.Outline);
    }
}
