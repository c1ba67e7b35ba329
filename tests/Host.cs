// Starts the BepInEx program once for the whole run, as BepInEx does, and builds small stages on
// the stand-in game types. Harmony patches are process-wide, so the tests run one at a time.
using System.Collections.Generic;
using BepInEx.Logging;
using Competitive;
using Logic.Perks.Totems;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class Host
{
    public static readonly List<string> Log = new List<string>();
    public static WhiteNoiseNetworkLogic Chat;
    private static Plugin plugin;

    public static Plugin Plugin
    {
        get
        {
            if (plugin == null)
            {
                // The game has loaded its language file before any plugin wakes.
                foreach (string key in new[] { "NewsPCTitle", "NewsPCContent", "NewsPCFooter", "Perk_Maim_Description", "FindClues" })
                    Localization.dictionary[key] = new[] { "game text " + key };
                var manager = new GameObject("BepInEx_Manager");
                Object.DontDestroyOnLoad(manager);
                plugin = manager.AddComponent<Plugin>();
                plugin.LoggerInstance.LogEvent += (level, data) => Log.Add($"{level}: {data}");
            }
            return plugin;
        }
    }

    /// <summary>A fresh stage with a bot monster and the given survivors, not yet started.</summary>
    public static StageScript Stage(GameModes mode, params bool[] survivorBots)
    {
        _ = Plugin;
        Engine.Reset();
        StageScript stage = new GameObject("Stage").AddComponent<StageScript>();
        stage.GameMode = mode;
        Milkstone.GameUtils.Mode.GameManager.PersistentData = new Logic.Mode.WhiteNoisePersistentGameData(Chat = new WhiteNoiseNetworkLogic());
        MonsterController monster = new GameObject("Monster").AddComponent<MonsterController>();
        monster.IsBot = true;
        monster.PlayerSlot = 100;
        stage.Monster = monster;
        for (int i = 0; i < survivorBots.Length; i++)
        {
            SurvivorController survivor = new GameObject("Survivor" + i).AddComponent<SurvivorController>();
            survivor.IsBot = survivorBots[i];
            survivor.PlayerSlot = (byte)i;
            survivor.Data = new SurvivorData(survivor, new SurvivorClothingDefinition { Character = new SurvivorDefinition { Id = "Survivor" + i } }, null);
            survivor.transform.position = new Vector3(i * 2f, 0f, 0f);
            if (survivor.IsBot) survivor.Movement = survivor.gameObject.AddComponent<SurvivorBotEntityMovement>();
            stage.Survivors.Add(survivor);
        }
        stage.LocalCharacter = stage.Survivors.Count > 0 ? stage.Survivors[0] : monster;
        return stage;
    }

    /// <summary>Gives the stage's monster its data, built from a definition with the given totem.</summary>
    public static MonsterData Monster(StageScript stage, params TotemPerk[] totemPerks)
    {
        var definition = new MonsterDefinition { Id = "Monster" };
        var totem = new TotemDefinition { Id = "Totem" };
        totem.Perks.AddRange(totemPerks);
        stage.Monster.Data = new MonsterData(stage.Monster, new MonsterClothingDefinition { Character = definition }, totem);
        return stage.Monster.Data;
    }

    public static void Frames(int count)
    {
        for (int i = 0; i < count; i++) Engine.Tick();
    }

    public static void Competitive(bool on)
    {
        _ = Plugin;
        if (on) Localizer.Localize(); else Localizer.Unlocalize();
    }
}
