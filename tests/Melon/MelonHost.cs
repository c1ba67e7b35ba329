// Starts the MelonLoader program once for the whole run, as MelonLoader does, in a process of its
// own so that only its patches are applied. Harmony patches are process-wide, so tests run one at
// a time.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Competitive;
using MelonLoader;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Every helper here reads Mod first, so the mod is created and patched before any game object a
/// test builds. The mod is created once and kept in a static field for the rest of the process.
/// </summary>
static class MelonHost
{
    /// <summary>
    /// Holds every line the mod's logger emits, as level and text. Nothing here clears it, so tests
    /// compare counts or remove the lines they add.
    /// </summary>
    public static readonly List<string> Log = new List<string>();
    private static MelonMod mod;

    public static MelonMod Mod
    {
        get
        {
            // Setup runs only on first access; after that, later calls return the same instance.
            if (mod == null)
            {
                // These localization keys are seeded with "game text " plus the key before the mod
                // starts, so they already exist when it initializes.
                foreach (string key in new[] { "NewsPCTitle", "NewsPCContent", "NewsPCFooter", "Perk_Maim_Description" })
                    Localization.dictionary[key] = new[] { "game text " + key };
                // The game's install: the tamper check reads its managed assemblies.
                string game = Directory.CreateTempSubdirectory().FullName;
                // The Managed folder is left empty, and the working directory is switched to the
                // new folder for the rest of the process.
                Directory.CreateDirectory(Path.Combine(game, "WhiteNoise2_Data", "Managed"));
                Directory.SetCurrentDirectory(game);
                // The mod's type comes from the MelonInfo attribute on the Competitive assembly
                // and is created by reflection.
                var info = typeof(Competitive.Competitive).Assembly.GetCustomAttribute<MelonInfoAttribute>();
                mod = (MelonMod)Activator.CreateInstance(info.SystemType);
                // The log hook is attached before initialization so lines written during startup
                // are captured too.
                mod.LoggerInstance.Logged += (level, text) => Log.Add($"{level}: {text}");
                // Initialization then late initialization, in that order.
                mod.OnInitializeMelon();
                mod.OnLateInitializeMelon();
            }
            return mod;
        }
    }

    /// <summary>A fresh ranked stage with a human monster and the given survivors, not yet started.</summary>
    public static StageScript Stage(params (string id, bool bot)[] survivors)
    {
        // Creates the mod before Engine.Reset and before any stage object is added.
        _ = Mod;
        Engine.Reset();
        StageScript stage = new GameObject("Stage").AddComponent<StageScript>();
        stage.GameMode = GameModes.Ranked;
        // A fresh persistent data object with its own network logic replaces whatever an earlier
        // test left.
        Milkstone.GameUtils.Mode.GameManager.PersistentData = new Logic.Mode.WhiteNoisePersistentGameData(new WhiteNoiseNetworkLogic());
        stage.Monster = new GameObject("Monster").AddComponent<MonsterController>();
        stage.Monster.Data = new MonsterData(stage.Monster, new MonsterClothingDefinition { Character = new MonsterDefinition { Id = "Monster" } }, new TotemDefinition());
        // The monster starts 200 units along x, far from the survivors and from the tape at x =
        // 12.
        stage.Monster.transform.position = new Vector3(200f, 0f, 0f);
        for (int i = 0; i < survivors.Length; i++)
        {
            var survivor = new GameObject(survivors[i].id).AddComponent<SurvivorController>();
            survivor.IsBot = survivors[i].bot;
            // Survivor i takes slot i and stands at x = 3i, so four survivors stand at 0, 3, 6 and
            // 9.
            survivor.PlayerSlot = (byte)i;
            survivor.Data = new SurvivorData(survivor, new SurvivorClothingDefinition { Character = new SurvivorDefinition { Id = survivors[i].id } }, null);
            survivor.transform.position = new Vector3(i * 3f, 0f, 0f);
            // Only bots are given a movement component; human survivors keep none.
            if (survivor.IsBot) survivor.Movement = survivor.gameObject.AddComponent<SurvivorBotEntityMovement>();
            stage.Survivors.Add(survivor);
        }
        // With no survivors, the monster becomes the local character.
        stage.LocalCharacter = stage.Survivors.Count > 0 ? stage.Survivors[0] : stage.Monster;
        var tape = new GameObject("Tape").AddComponent<TapeInstance>();
        tape.transform.position = new Vector3(12f, 0f, 0f);
        // Every stage gets exactly one tape goal, at x = 12.
        stage.Goals.Add(tape);
        return stage;
    }

    /// <summary>
    /// Each frame ticks the engine once and then calls the mod's late update, in that order.
    /// </summary>
    public static void Frames(int count)
    {
        for (int i = 0; i < count; i++)
        {
            Engine.Tick();
            Mod.OnLateUpdate();
        }
    }

    public static void Competitive(bool on)
    {
        _ = Mod;
        // The mode switch localizes or unlocalizes the game's texts; the mod is created first so
        // that step runs with the mod in place.
        if (on) Localizer.Localize(); else Localizer.Unlocalize();
    }
}
