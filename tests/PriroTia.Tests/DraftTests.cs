using PriroTia.Harmony;
using UnityEngine;

namespace PriroTia.Tests;

/// <summary>The room-drafting family through the running mod: the notices drawn by the PlayMaker GUI hook.</summary>
[Collection("mod")]
public class DraftTests(ModFixture fx)
{
    private static List<(Rect position, string text)> Labels() => GUI.Labels.ToList();

    /// <summary>Frames until no notice is left from an earlier test.</summary>
    private static void NoLabels()
    {
        StandIn.Engine.RunUntil(() => Harmony.Patches.labels.Count == 0, 2000);
        Assert.Empty(Harmony.Patches.labels);
    }

    [Fact]
    public void ShowMsgOfTheLaterEffectsFillsViewerAndAlphaAndFadesInAndOut()
    {
        fx.Mod.ConfigShowEffectHud.Value = false; // the effect HUD's own labels stay out of this count
        NoLabels();
        PriroTiaMod.ShowMsg("alice", "<color=#FF6B6B{op}>{viewer}</color>", "key");
        PriroTiaMod.ShowMsg(null, "{viewer} here");
        StandIn.Engine.RunFrame();
        Assert.Equal([(new Rect(0, 40, Screen.width, 40), "<i><color=#FFFFFF00><color=#FF6B6B00>alice</color></color></i>"),
            (new Rect(0, 90, Screen.width, 40), "<i><color=#FFFFFF00>PriroTia here</color></i>")], Labels());
        StandIn.Engine.RunFrame();
        Assert.Equal("<i><color=#FFFFFF0F><color=#FF6B6B0F>alice</color></color></i>", Labels()[0].text);
        StandIn.Engine.RunUntil(() => Labels()[0].text.Contains("FF>alice"), 100);
        StandIn.Engine.RunUntil(() => Labels()[0].text.Contains("00>alice"), 300);
        Assert.Equal(2, Labels().Count);
        NoLabels();
        fx.Mod.ConfigShowEffectHud.Value = true;
    }
}
