using System;
using ConnectorLib.JSON;
using PriroTia.Common;

namespace PriroTia.Delegates.Effects.Implementations;

/// <summary>
/// Accepts any request and reports Success without changing the game.
/// </summary>
[Effect("testeffect2")]
public class TestEffect2 : Effect
{
    public TestEffect2(PriroTiaMod mod, NetworkClient client): base(mod, client) { }

    /// <summary>
    /// Only an exception would produce Retry here.
    /// </summary>
    public override EffectResponse Start(EffectRequest request)
    {
        try
        {
            return EffectResponse.Success(request.ID);
        }
        catch (Exception e)
        {
            PriroTiaMod.LogDebug($"effect error: {e}");
            return EffectResponse.Retry(request.ID);
        }
    }
}
