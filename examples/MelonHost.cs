// Plays MelonLoader's part: creates the mod named by the assembly's MelonInfo, initialises it,
// then runs a small match on the stand-in game and prints what the patches changed.
using System;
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
        foreach (string key in new[] { "NewsPCTitle", "NewsPCContent", "NewsPCFooter", "Perk_Maim_Description" }) Localization.dictionary[key] = new[] { "" };
        // The game's install: the tamper check reads its managed assemblies.
        string game = System.IO.Directory.CreateTempSubdirectory().FullName;
        System.IO.Directory.CreateDirectory(System.IO.Path.Combine(game, "WhiteNoise2_Data", "Managed"));
        System.IO.Directory.SetCurrentDirectory(game);
        var info = typeof(Competitive.Competitive).Assembly.GetCustomAttribute<MelonInfoAttribute>();
        var mod = (MelonMod)Activator.CreateInstance(info.SystemType);
        mod.OnInitializeMelon();
        mod.OnLateInitializeMelon();
        Console.WriteLine($"{info.Name} {info.Version}: patched game methods: {Harmony.GetAllPatchedMethods().Count()}");
    }
}
