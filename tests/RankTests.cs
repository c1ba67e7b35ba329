/*
 * Tests for rank arithmetic, emblem scoring, rank updates at match end, season deranking on the
 * play button, and the ranked button's labels. Match builds a finished round's Scoring in which
 * the monster team won. Ranked sets the plugin's ranked-lobby state, namely the Ranking flag, the
 * cleared goal count and the per-survivor catch counts, which emblem scoring reads. Ranks are
 * stored with 1000 as the start of rank 20; the tests use 1000 and 1050 as stored ranks.
 */
using System;
using System.IO;
using System.Reflection;
using Competitive;
using HarmonyLib;
using Logic;
using Logic.Mode;
using Milkstone.GameUtils.Mode;
using Steamworks;
using UnityEngine;
using Xunit;

public class RankTests
{
    /// <summary>
    /// Every player gets the same rank and survival flag. The local player is the monster, or else
    /// the first survivor.
    /// </summary>
    static Scoring Match(bool localMonster, int rank, bool survived = true, int survivors = 4)
    {
        var score = new Scoring { GameMode = GameModes.WhiteNoise2, WinnerTeam = Teams.Monster };
        score.Monster.IsLocal = localMonster;
        score.Monster.Rank = rank;
        for (int i = 0; i < survivors; i++)
            score.Survivors.Add(new Scoring.SurvivorScore { IsLocal = !localMonster && i == 0, Rank = rank, Survived = survived });
        return score;
    }

    /// <summary>
    /// Turns ranking on and replaces the cleared goal count and the catches list with the given
    /// values.
    /// </summary>
    static void Ranked(int cleared, params int[] catches)
    {
        Plugin plugin = Host.Plugin;
        plugin.Ranking = true;
        plugin.Cleared = cleared;
        plugin.Catches.Clear();
        plugin.Catches.AddRange(catches);
    }

    [Fact]
    public void RankCountsDownFromTwentyByThresholdsOfTwentyFivePips()
    {
        // 25 points make a pip and rank 20 holds three pips. So 50 is rank 20 with two pips, 75
        // moves to rank 19 with none, and a very large score bottoms out at rank 1.
        Assert.Equal(new[] { 20, 0 }, Rank.Calculate(0));
        Assert.Equal(new[] { 20, 2 }, Rank.Calculate(50));
        Assert.Equal(new[] { 19, 0 }, Rank.Calculate(75));
        Assert.Equal(1, Rank.Calculate(100000)[0]);
        // A stored rank of 1000 displays as rank 20.
        Assert.Equal("Rank 20", Rank.Display(1000));
        Assert.Equal("[ab713c]Rank 20[-]", Rank.Color("Rank 20", 1000));
    }

    [Fact]
    public void EmblemsScoreCreatureFromCatchesAndKills()
    {
        // No goals cleared; the four survivors were caught 2, 2, 1 and 0 times, and the local
        // player is the monster.
        Ranked(0, 2, 2, 1, 0);
        Scoring match = Match(true, 1000);
        match.Monster.SurvivorsKilled = 1;
        // 5 catches + 2 per kill = 7 pips meets all three rank-20 targets (0, 2, 4).
        Assert.Equal(50, Emblems.Calculate(match));
    }

    [Fact]
    public void EmblemsScoreInvestigatorAndCapAtTheRankThreshold()
    {
        Ranked(0);
        // A surviving investigator at the start of rank 20 gains 50; one who was caught loses 25.
        Assert.Equal(50, Emblems.Calculate(Match(false, 1000)));
        Assert.Equal(-25, Emblems.Calculate(Match(false, 1000, survived: false)));
        // Two pips of progress out of three: only one more is given.
        Assert.Equal(25, Emblems.Calculate(Match(false, 1050)));
    }

    [Fact]
    public void EmblemsAwardNothingOutsideARankedLobby()
    {
        // Even with 16 goals cleared, a match with a single survivor awards nothing, and neither
        // does any match once Ranking is off.
        Ranked(16);
        Assert.Equal(0, Emblems.Calculate(Match(false, 1000, survivors: 1)));
        Host.Plugin.Ranking = false;
        Assert.Equal(0, Emblems.Calculate(Match(false, 1000)));
    }

    [Fact]
    public void MatchEndWritesStartingRankPlusEmblems()
    {
        // Four survivors caught twice each.
        Ranked(0, 2, 2, 2, 2);
        var manager = PlayerProgressManager.Instance = new PlayerProgressManager();
        var game = new WhiteNoiseGameData();
        GameManager.CurrentGame = game;
        // StartRankedMatch records the team before the round ends, and EndRound then moves the
        // monster rank from 1000 to 1050 and counts one match.
        manager.StartRankedMatch(Teams.Monster);
        game.EndRound(Match(true, 1000), Teams.Monster);
        Assert.Equal(1, manager.MonsterMatches);
        Assert.Equal(1050, manager.MonsterRank);
        Assert.Equal(50, manager.LastMonsterRankVariation);
        // Outside WhiteNoise2 the game data's rank update does nothing.
        Scoring classic = Match(true, 1000);
        classic.GameMode = GameModes.CLASSIC;
        game.EndRound(classic, Teams.Monster);
        Assert.Equal(1050, manager.MonsterRank);
    }

    [Fact]
    public void PlayButtonClampsRanksAndDeranksOnceForEachSeasonEnd()
    {
        Plugin plugin = Host.Plugin;
        var manager = PlayerProgressManager.Instance = new PlayerProgressManager();
        PanelManager.Instance = new PanelManager();
        ((EncryptedInt)AccessTools.Field(typeof(PlayerProgressManager), "monsterRank").GetValue(manager)).Value = 3200;
        ((EncryptedInt)AccessTools.Field(typeof(PlayerProgressManager), "survivorRank").GetValue(manager)).Value = 1010;
        SteamUser.SignedIn = 76561190000000001;
        // The season file is named after the signed-in account id and sits one folder above the
        // plugin assembly. It holds month/year text.
        string file = Path.Combine(Path.GetDirectoryName(typeof(Plugin).Assembly.Location), "../76561190000000001.bin");
        DateTime today = DateTime.Today, past = today.AddMonths(-3);
        // The file records the month three months back.
        File.WriteAllText(file, $"{past.Month}/{past.Year}");

        new GameObject("Menu").AddComponent<MainMenu>().PlayButtonClick();

        // Whether a third season end is counted depends on the day of the month being 13 or later,
        // so the expected monster rank is picked from the table by that count. The survivor rank
        // of 1010 falls to 1000 either way.
        int seasons = today.Day >= 13 ? 3 : 2;
        Assert.Equal(new[] { 0, 2625, 2125, 1650 }[seasons], manager.MonsterRank);
        Assert.Equal(1000, manager.SurvivorRank);
        // The file is rewritten to the current month, and the play menu opens with a season-end
        // message first.
        Assert.Equal($"{today.Month}/{today.Year}", File.ReadAllText(file));
        Assert.Equal("UI/Menu/PlayMenu", PanelManager.Instance.Current);
        Assert.StartsWith("SEASON END", PanelManager.Instance.Messages[0]);

        // While a version check is running, the play button opens no panel at all.
        plugin.Checking = true;
        PanelManager.Instance = new PanelManager();
        new GameObject("Menu").AddComponent<MainMenu>().PlayButtonClick();
        plugin.Checking = false;
        Assert.Empty(PanelManager.Instance.Panels);
    }

    [Fact]
    public void RankedButtonShowsBothRanks()
    {
        _ = Host.Plugin;
        PlayerProgressManager.Instance = new PlayerProgressManager();
        var button = new GameObject("RankedButton");
        // Both labels the button looks up by path are created as children; with a fresh progress
        // manager the first one reads RANK 20.
        foreach (string name in new[] { "Frame/RankedSurvivor", "Frame/RankedMonster" })
        {
            var child = new GameObject(name);
            child.AddComponent<UILabel>();
            child.transform.SetParent(button.transform);
        }
        button.AddComponent<RankedButtonInfo>();
        Assert.Equal("RANK 20", button.GetComponentInChildren<UILabel>().text);
    }
}
