// Plays BepInEx's part: starts the plugin on a GameObject, then runs a small match on the
// stand-in game and prints what the patches changed.
using System;
using System.Linq;
using Competitive;
using HarmonyLib;
using Logic.Mode;
using Milkstone.GameUtils.Mode;
using UnityEngine;

static class BepInExHost
{
    public static void Run()
    {
        // Localization.Get returns the key itself when an entry is missing or null, so seeding
        // this entry lets the later Maim line show whether that text was changed. Language 0 is
        // the default, so one entry per array is enough.
        Localization.dictionary["Perk_Maim_Description"] = new[] { "Maim: the game's own text." };
        // With these keys present, Get gives the stored entries instead of echoing the key names.
        foreach (string key in new[] { "NewsPCTitle", "NewsPCContent", "NewsPCFooter" }) Localization.dictionary[key] = new[] { "" };
        var manager = new GameObject("BepInEx_Manager");
        UnityEngine.Object.DontDestroyOnLoad(manager);
        // AddComponent starts the plugin the way BepInEx does. The BaseUnityPlugin constructor
        // reads the BepInPlugin attribute to name its log source, so a plugin class without that
        // attribute fails here.
        Plugin plugin = manager.AddComponent<Plugin>();
        Console.WriteLine($"Patched game methods: {Harmony.GetAllPatchedMethods().Count()}");
        Console.WriteLine($"News title: {Localization.Get("NewsPCTitle")}");

        // The unpatched formula is survivors + 2, so 4 survivors give 6. A different number on the
        // ranked line below shows that Localize changed the result.
        Console.WriteLine($"Finale spawns for 4 survivors, unranked: {GameGlobals.FinaleSpawnCount(4)}");
        Localizer.Localize(); // what the Ranked button does once the version check passes
        Console.WriteLine($"Finale spawns for 4 survivors, ranked: {GameGlobals.FinaleSpawnCount(4)}");
        Console.WriteLine($"Maim perk: {Localization.Get("Perk_Maim_Description")}");

        // SurvivorData and MonsterData read StageScript.Instance.GameMode in their constructors.
        // The stage must therefore exist, with its mode set, before any character data is built
        // below.
        StageScript stage = new GameObject("Stage").AddComponent<StageScript>();
        stage.GameMode = GameModes.WhiteNoise2;
        var chat = new WhiteNoiseNetworkLogic();
        GameManager.PersistentData = new WhiteNoisePersistentGameData(chat);
        stage.Monster = new GameObject("Monster").AddComponent<MonsterController>();
        // The monster's slot is kept apart from the survivor slots 0 to 3.
        stage.Monster.PlayerSlot = 100;
        var creature = new MonsterDefinition { Id = "Creature" };
        stage.Monster.Data = new MonsterData(stage.Monster, new MonsterClothingDefinition { Character = creature }, new TotemDefinition());
        stage.Monster.transform.position = new Vector3(200f, 0f, 0f);
        for (int i = 0; i < 4; i++)
        {
            var survivor = new GameObject("Survivor" + i).AddComponent<SurvivorController>();
            // Slots 2 and 3 are bots. Only bots get a Movement component, which the bot report
            // below casts.
            survivor.IsBot = i >= 2;
            survivor.PlayerSlot = (byte)i;
            survivor.Data = new SurvivorData(survivor, new SurvivorClothingDefinition { Character = new SurvivorDefinition { Id = new[] { "Alice", "Bob", "Carol", "Dave" }[i] } }, null);
            // Survivors stand at x = 0, 3, 6 and 9. Survivor3 is nearest the tape at x = 12, at
            // distance 3, which is beyond the interaction reach (squared distance at most 4, so 2
            // units).
            survivor.transform.position = new Vector3(i * 3f, 0f, 0f);
            if (survivor.IsBot) survivor.Movement = survivor.gameObject.AddComponent<SurvivorBotEntityMovement>();
            stage.Survivors.Add(survivor);
        }
        stage.LocalCharacter = stage.Survivors[0];
        var tape = new GameObject("Tape").AddComponent<TapeInstance>();
        tape.transform.position = new Vector3(12f, 0f, 0f);
        stage.Goals.Add(tape);

        stage.StartGame();
        Console.WriteLine($"Match counts for ranking: {plugin.Ranking}; compass interval: {stage.Survivors[0].Data.CompassUseInterval}s");
        for (int i = 0; i < 5; i++) Engine.Tick();
        foreach (SurvivorController bot in stage.Survivors.Where(s => s.IsBot))
            Console.WriteLine($"Bot {bot.Data.CharacterDefinition.Id}: {((SurvivorBotEntityMovement)bot.Movement).State}");
        Console.WriteLine($"Bot chat: {string.Join(" | ", chat.Entries)}");

        // Each Catch takes one life while the survivor is alive and not in the caught state. The
        // data starts with 3 lives, so after three calls Bob is dead and is scored as not survived
        // below.
        stage.Survivors[1].Data.Catch();
        stage.Survivors[1].Data.Catch();
        stage.Survivors[1].Data.Catch();
        Console.WriteLine($"Catches per survivor: {string.Join(", ", plugin.Catches)}");
        // Reflection calls the private ClearGoal directly and skips Clear. As a result, the tape
        // is not marked cleared, the cleared-goal count goes to 1, and OnClearGoal fires with
        // false. That is far below the 8 goals that begin the finale.
        AccessTools.Method(typeof(StageScript), "ClearGoal").Invoke(stage, new object[] { stage.Survivors[0], tape });
        Console.WriteLine($"Goals cleared by the local survivor: {plugin.Cleared}");

        var score = new Scoring { GameMode = GameModes.WhiteNoise2, WinnerTeam = Teams.Survivors };
        foreach (SurvivorController survivor in stage.Survivors)
            score.Survivors.Add(new Scoring.SurvivorScore { IsLocal = survivor == stage.Survivors[0], Rank = 1000, Survived = survivor.Data.IsAlive });
        var game = new WhiteNoiseGameData();
        GameManager.CurrentGame = game;
        // This adds one survivor match played and resets the match's rank change. Both ranks start
        // at 1000.
        PlayerProgressManager.Instance.StartRankedMatch(Teams.Survivors);
        game.EndRound(score, Teams.Survivors);
        int rank = PlayerProgressManager.Instance.SurvivorRank;
        // After this single match, rank - 1000 is the net change that the match made.
        Console.WriteLine($"Survivor rank after the match: {rank} RP ({Rank.Display(rank)}, {Rank.Calculate(rank - 1000)[1]} skulls)");
    }
}
