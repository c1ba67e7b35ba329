// Plays MelonLoader's part: creates the mod named by the assembly's MelonInfo, initialises it,
// then runs a small match on the stand-in game with OnLateUpdate frames and prints what changed.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Competitive;
using HarmonyLib;
using MelonLoader;
using UnityEngine;

static class MelonHost
{
    public static void Run()
    {
        // All four keys get the same text, so Get returns it for each of them instead of the key.
        foreach (string key in new[] { "NewsPCTitle", "NewsPCContent", "NewsPCFooter", "Perk_Maim_Description" }) Localization.dictionary[key] = new[] { "Maim: the game's own text." };
        // The game's install: the tamper check reads its managed assemblies.
        string game = Directory.CreateTempSubdirectory().FullName;
        Directory.CreateDirectory(Path.Combine(game, "WhiteNoise2_Data", "Managed"));
        // Relative paths now resolve inside this temporary install.
        Directory.SetCurrentDirectory(game);

        // The mod type comes from the assembly's MelonInfo attribute. Without that attribute, info
        // is null and the next line throws.
        var info = typeof(Competitive.Competitive).Assembly.GetCustomAttribute<MelonInfoAttribute>();
        var mod = (MelonMod)Activator.CreateInstance(info.SystemType);
        // The two initialise calls come in the order MelonLoader uses, before any frames run.
        mod.OnInitializeMelon();
        mod.OnLateInitializeMelon();
        Console.WriteLine($"{info.Name} {info.Version}: patched game methods: {Harmony.GetAllPatchedMethods().Count()}");

        var denali = new SurvivorDefinition { Id = "Denali", Speed = (SurvivorStatValues)6 };
        var doll = new MonsterDefinition { Id = "MonsterDoll" };
        // SpeedMultiplier and FearBoostCooldown are not among the stats that GetBaseStat switches
        // on, so both fall to NORMAL here. Denali's Speed of 6 is not what this line reads.
        Console.WriteLine($"Unranked: Denali speed multiplier {denali.GetBaseStat(SurvivorStats.SpeedMultiplier)}, doll fear cooldown {doll.GetBaseStat(MonsterStats.FearBoostCooldown)}");
        Localizer.Localize(); // what the ranked menu does once the version check passes
        // The int casts show the raw numbers. Unpatched, both stats would print 5, the value of
        // NORMAL.
        Console.WriteLine($"Ranked:   Denali speed multiplier {(int)denali.GetBaseStat(SurvivorStats.SpeedMultiplier)}, doll fear cooldown {(int)doll.GetBaseStat(MonsterStats.FearBoostCooldown)}");
        Console.WriteLine($"Maim perk: {Localization.Get("Perk_Maim_Description")}");

        StageScript stage = new GameObject("Stage").AddComponent<StageScript>();
        // Ranked is not a classic mode, so every perk of each definition is kept when the
        // character data is built.
        stage.GameMode = GameModes.Ranked;
        Milkstone.GameUtils.Mode.GameManager.PersistentData = new Logic.Mode.WhiteNoisePersistentGameData(new WhiteNoiseNetworkLogic());
        stage.Monster = new GameObject("Monster").AddComponent<MonsterController>();
        stage.Monster.Data = new MonsterData(stage.Monster, new MonsterClothingDefinition { Character = doll }, new TotemDefinition());
        stage.Monster.transform.position = new Vector3(200f, 0f, 0f);
        // Each name serves both as the GameObject's name and as the definition's Id. Slots 2 and 3
        // become bots.
        string[] names = { "ClassicHannah", "Bob", "Carol", "Dave" };
        for (int i = 0; i < names.Length; i++)
        {
            var survivor = new GameObject(names[i]).AddComponent<SurvivorController>();
            survivor.IsBot = i >= 2;
            survivor.PlayerSlot = (byte)i;
            survivor.Data = new SurvivorData(survivor, new SurvivorClothingDefinition { Character = new SurvivorDefinition { Id = names[i] } }, null);
            survivor.transform.position = new Vector3(i * 3f, 0f, 0f);
            if (survivor.IsBot) survivor.Movement = survivor.gameObject.AddComponent<SurvivorBotEntityMovement>();
            stage.Survivors.Add(survivor);
        }
        stage.LocalCharacter = stage.Survivors[0];
        var tape = new GameObject("Tape").AddComponent<TapeInstance>();
        tape.transform.position = new Vector3(12f, 0f, 0f);
        stage.Goals.Add(tape);

        stage.StartGame();
        // A new SurvivorData starts with 3 lives at most. The later line shows whether the frames
        // changed that maximum.
        Console.WriteLine($"Match counts for ranking: {!Global.IsInvalid}; ClassicHannah's lives before: {stage.Survivors[0].Data.Lives.MaxValue}");
        // Each frame ticks the engine first and then calls OnLateUpdate, the order in which
        // MelonLoader's late update follows a frame's updates.
        for (int i = 0; i < 5; i++)
        {
            Engine.Tick();
            mod.OnLateUpdate();
        }
        Console.WriteLine($"ClassicHannah's lives while playing: {stage.Survivors[0].Data.Lives.MaxValue}");
        foreach (SurvivorController bot in stage.Survivors.Where(s => s.IsBot))
            Console.WriteLine($"Bot {bot.Data.CharacterDefinition.Id}: {((SurvivorBotEntityMovement)bot.Movement).State}");
        stage.Survivors[1].Data.Catch();
        Console.WriteLine($"Catches per survivor: {string.Join(", ", Global.Catches)}");
        // The unpatched formula gives 4 + 2 = 6.
        Console.WriteLine($"Finale spawns for 4 survivors, ranked: {GameGlobals.FinaleSpawnCount(4)}");
    }
}
