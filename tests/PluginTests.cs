/*
 * Tests for the plugin that Host loads: that Awake registers the instance and applies all its
 * patches under one Harmony id, that localized texts switch with competitive mode, that the Fetch
 * coroutine works, that the exception finalizer logs, and that the assembly tamper check flags
 * changes. Fetch is driven by starting it on the plugin and pumping Host.Frames until the plugin's
 * Checking flag drops. Log output is read from Host.Log.
 */
using System;
using System.IO;
using System.Linq;
using Competitive;
using HarmonyLib;
using UnityEngine;
using Xunit;

public class PluginTests
{
    [Fact]
    public void AwakeSetsInstanceAndAppliesEveryGroupThroughOneHarmony()
    {
        Plugin plugin = Host.Plugin;
        Assert.Same(plugin, Plugin.Instance);
        // Every patched method in the process must list the plugin's Harmony id among its owners.
        var patched = Harmony.GetAllPatchedMethods().ToList();
        // One method from each of three patch groups: a public static formula, a method looked up
        // by a type-and-name string, and a CameraEffects method.
        Assert.Contains(typeof(GameGlobals).GetMethod("FinaleSpawnCount"), patched);
        Assert.Contains(AccessTools.Method("WhiteNoiseNetworkServerBehaviour:SetLevel"), patched);
        Assert.Contains(AccessTools.Method(typeof(CameraEffects), "ApplySettings"), patched);
        Assert.All(patched, method => Assert.Contains("com.dalrobex.competitive", Harmony.GetPatchInfo(method).Owners));
        // The news texts are the last step of Awake, so they show that no patch group threw.
        Assert.Equal("RUTHLESS COMPETITION", Localization.dictionary["NewsPCTitle"][Localizer.Language]);
    }

    [Fact]
    public void PerkTextsSwitchWithCompetitiveModeAndNewsTextsStay()
    {
        Host.Competitive(false);
        Assert.Equal("game text Perk_Maim_Description", Localization.Get("Perk_Maim_Description"));
        // A key the game lacks gets the new text at once.
        Assert.StartsWith("Each Idol summoned decreases the Investigators' Bravery", Localization.Get("Perk_Nightmare_Description"));
        Host.Competitive(true);
        Assert.True(Localizer.Competitive);
        // In competitive mode the maim perk text is replaced; switching back restores the game's
        // text.
        Assert.StartsWith("Each Idol summoned decreases the Investigators' Vitality", Localization.Get("Perk_Maim_Description"));
        Host.Competitive(false);
        Assert.Equal("game text Perk_Maim_Description", Localization.Get("Perk_Maim_Description"));
        // The news title keeps the new text with competitive mode off, unlike the perk texts.
        Assert.Equal("RUTHLESS COMPETITION", Localization.Get("NewsPCTitle"));
    }

    [Fact]
    public void FetchHandsTheBodyToTheCallbackAndTogglesChecking()
    {
        Plugin plugin = Host.Plugin;
        string file = Path.GetTempFileName();
        File.WriteAllText(file, "com.dalrobex.competitive#2.2.3");
        string body = null;
        // A local file URI is fetched, so no network is needed; Checking is already true right
        // after the coroutine starts.
        plugin.StartCoroutine(Plugin.Fetch(new Uri(file).AbsoluteUri, text => body = text));
        Assert.True(plugin.Checking);
        // Frames are pumped up to 500 times with a short sleep so the request can finish. The loop
        // stops early once Checking goes false.
        for (int i = 0; i < 500 && plugin.Checking; i++) { Host.Frames(1); System.Threading.Thread.Sleep(2); }
        Assert.False(plugin.Checking);
        Assert.Equal("com.dalrobex.competitive#2.2.3", body);
    }

    [Fact]
    public void FetchOfAFailingUrlMakesNoCall()
    {
        Plugin plugin = Host.Plugin;
        bool called = false;
        // A fresh GUID makes a path that does not exist, so the request fails; the callback must
        // not run, and Checking still returns to false.
        plugin.StartCoroutine(Plugin.Fetch(new Uri(Path.Combine(Path.GetTempPath(), "missing-" + Guid.NewGuid())).AbsoluteUri, _ => called = true));
        for (int i = 0; i < 500 && plugin.Checking; i++) { Host.Frames(1); System.Threading.Thread.Sleep(2); }
        Assert.False(plugin.Checking);
        Assert.False(called);
    }

    [Fact]
    public void FinalizerLogsOnlyAnException()
    {
        _ = Host.Plugin;
        int before = Host.Log.Count;
        // A null exception logs nothing; a real one is logged at Error level with its type and
        // message.
        Plugin.Finalizer(null);
        Assert.Equal(before, Host.Log.Count);
        Plugin.Finalizer(new InvalidOperationException("boom"));
        Assert.Contains("Error: System.InvalidOperationException: boom", Host.Log.Last());
    }

    [Fact]
    public void TamperCheckFlagsEveryUnknownOrChangedAssembly()
    {
        _ = Host.Plugin;
        // A fresh game folder with an empty Managed directory becomes the working directory. The
        // previous directory is restored in finally even if an assertion fails.
        string game = Directory.CreateTempSubdirectory().FullName;
        string managed = Directory.CreateDirectory(Path.Combine(game, "WhiteNoise2_Data", "Managed")).FullName;
        string previous = Directory.GetCurrentDirectory();
        Directory.SetCurrentDirectory(game);
        try
        {
            // An empty Managed folder counts as not tampered.
            Assert.False(Anticheat.Evaluations.Tampered());
            // KDTree.dll is written with changed contents and Cheat.dll under an unknown name;
            // both are logged as modified.
            File.WriteAllText(Path.Combine(managed, "KDTree.dll"), "changed");
            File.WriteAllText(Path.Combine(managed, "Cheat.dll"), "unknown");
            Assert.True(Anticheat.Evaluations.Tampered());
            Assert.Contains("Warning: The following assembly has been modified: KDTree.dll", Host.Log);
            Assert.Contains("Warning: The following assembly has been modified: Cheat.dll", Host.Log);
        }
        finally
        {
            Directory.SetCurrentDirectory(previous);
        }
    }
}
