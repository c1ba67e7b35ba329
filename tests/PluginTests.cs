using System.Linq;
using Competitive;
using HarmonyLib;
using Xunit;

public class PluginTests
{
    [Fact]
    public void AwakeSetsInstanceAndAppliesEveryGroupThroughOneHarmony()
    {
        Plugin plugin = Host.Plugin;
        Assert.Same(plugin, Plugin.Instance);
        var patched = Harmony.GetAllPatchedMethods().ToList();
        Assert.Contains(typeof(GameGlobals).GetMethod("FinaleSpawnCount"), patched);
        Assert.Contains(AccessTools.Method("WhiteNoiseNetworkServerBehaviour:SetLevel"), patched);
        Assert.All(patched, method => Assert.Contains("com.dalrobex.competitive", Harmony.GetPatchInfo(method).Owners));
        // The news texts are the last step of Awake, so they show that no patch group threw.
        Assert.Equal("RUTHLESS COMPETITION", Localization.dictionary["NewsPCTitle"][Localizer.Language]);
    }
}
