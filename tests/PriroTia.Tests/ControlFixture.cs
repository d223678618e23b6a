using System.Reflection;
using BepinControl;
using HarmonyLib;

namespace PriroTia.Tests;

/// <summary>
/// A ControlClient start as the example builds it, with the app played on ControlClient's fixed
/// port; on dispose the client stops, the app goes away and the start's patches come off.
/// </summary>
public abstract class ControlFixture : IDisposable
{
    public AppSocket App { get; private set; }
    private readonly ControlClient m_client;
    private readonly string m_harmonyId;

    protected ControlFixture(Func<object> start, string harmonyId)
    {
        StandIn.World.Load();
        App = new AppSocket(ControlClient.CV_PORT);
        object mod = start();
        m_harmonyId = harmonyId;
        m_client = (ControlClient)mod.GetType().GetField("client", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(mod);
        App.AcceptMod();
        App.WaitFor(m => (string)m["type"] == "GameUpdate");
    }

    /// <summary>Closes the app and opens it again on the same port; the mod connects again.</summary>
    public void RestartApp()
    {
        App.Dispose();
        App = new AppSocket(ControlClient.CV_PORT);
        App.AcceptMod();
    }

    public void Dispose()
    {
        m_client.Stop();
        App.Dispose();
        SpinWait.SpinUntil(() => !ControlClient.connected, 3000);
        new HarmonyLib.Harmony(m_harmonyId).UnpatchAll(m_harmonyId);
    }
}

public sealed class CCModFixture() : ControlFixture(() => new UnityEngine.GameObject("BepInEx_Manager").AddComponent<AngerFootPriroTia.CCMod>(), "EvveTix.PriroTia");

public sealed class MainFixture() : ControlFixture(StartMain, typeof(Main).FullName)
{
    private static object StartMain()
    {
        var main = new Main();
        new HarmonyLib.Harmony(typeof(Main).FullName).PatchAll(typeof(Main).Assembly);
        main.Start();
        return main;
    }
}

[CollectionDefinition("ccmod")]
public class CCModCollection : ICollectionFixture<CCModFixture> { }

[CollectionDefinition("main")]
public class MainCollection : ICollectionFixture<MainFixture> { }
