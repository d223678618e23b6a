/*
 * Takes one clover ticket for "takeclover" and refuses with Retry when the player has none, so
 * this effect never pushes the count below zero. Errors are logged and answered with Retry.
 */
using System;
using ConnectorLib.JSON;
using UnityEngine;

namespace PriroTia.Delegates.Effects.Implementations;

[Effect("takeclover")]
public class TakeClover : Effect
{
    public TakeClover(PriroTiaMod mod, NetworkClient client) : base(mod, client)
    {
    }

    public override EffectResponse Start(EffectRequest request)
    {
        try
        {
            var current = GameplayData.CloverTicketsGet();
            // Example: a count of 1 passes and leaves 0, while a count of 0 is refused.
            if (current < 1) return EffectResponse.Retry(request.ID);

            GameplayData.CloverTicketsAdd(-1, false);
            PriroTiaMod.ShowMsg(request.viewer,
                "<color=#FF6B6B>{viewer}</color> <color=#FFFFFF>took a clover ticket!</color>");
            return EffectResponse.Success(request.ID);
        }
        catch (Exception e)
        {
            PriroTiaMod.LogDebug($"effect error: {e}");
            return EffectResponse.Retry(request.ID);
        }
    }
}
