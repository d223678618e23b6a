using System;
using System.Linq;
using System.Text.RegularExpressions;
using ConnectorLib.JSON;

namespace PriroTia.Delegates.Effects;

/// <summary>
/// One handler class for one or more effect codes. The loader builds a single instance per class;
/// the scheduler calls Start for each request and, for timed effects, Tick every frame, Pause and
/// Resume while the game is not ready, and Stop when the time is up.
/// </summary>
public abstract class Effect
{
    protected Effect(PriroTiaMod mod, NetworkClient client)
    {
        Mod = mod;
        Client = client;
        Attributes = GetType().GetCustomAttributes<EffectAttribute>(false);
    }

    public PriroTiaMod Mod { get; }

    public NetworkClient Client { get; }

    public GameStateManager GameStateManager => Mod.GameStateManager;

    public EffectAttribute[] Attributes { get; }

    public abstract EffectResponse Start(EffectRequest request);

    public virtual EffectResponse Tick(EffectRequest request) => null;

    public virtual EffectResponse Pause(EffectRequest request) => EffectResponse.Paused(request.ID);

    public virtual EffectResponse Resume(EffectRequest request) => EffectResponse.Resumed(request.ID);

    public virtual EffectResponse Stop(EffectRequest request) => EffectResponse.Finished(request.ID);

    /// <summary>The attribute that claims the code: an exact code first, then a pattern.</summary>
    public EffectAttribute GetAttribute(string code) =>
        Attributes.FirstOrDefault(a => a.IDs.Contains(code))
        ?? Attributes.FirstOrDefault(a => a.IDs.Any(id => EffectAttribute.IsPattern(id) && Regex.IsMatch(code ?? "", $"^(?:{id})$")))
        ?? Attributes.FirstOrDefault();

    /// <summary>
    /// True while another running timed effect conflicts with this request: one whose code or
    /// group is in this code's conflicts, or, for an unstacked effect, the same code.
    /// </summary>
    protected bool HasConflict(EffectRequest request) => Mod.Scheduler?.HasConflict(this, request) ?? false;

    protected static EffectResponse Success(uint id, string message = null) => EffectResponse.Success(id, message);

    protected static EffectResponse Retry(uint id, string message = null) => EffectResponse.Retry(id, message);

    protected static EffectResponse Finished(uint id, string message = null) => EffectResponse.Finished(id, message);

    protected static EffectResponse Failure(uint id, string message = null) => EffectResponse.Failure(id, message);

    protected static void ShowMsg(string viewer, string msg, string key = null) => PriroTiaMod.ShowMsg(viewer, msg, key);

    protected static void LogDebug(string message) => PriroTiaMod.LogDebug(message);
}
