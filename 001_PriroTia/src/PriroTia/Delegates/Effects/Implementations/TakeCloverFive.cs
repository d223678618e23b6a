/*
 * Takes five clover tickets at once for "takeclover5", using the same read, check and subtract
 * steps as TakeClover. Exceptions are logged and answered with Retry.
 */
using System;
using ConnectorLib.JSON;
using UnityEngine;

namespace PriroTia.Delegates.Effects.Implementations;

[Effect("takeclover5")]
public class TakeCloverFive : Effect
{
    public TakeCloverFive(PriroTiaMod mod, NetworkClient client) : base(mod, client)
    {
    }

    public override EffectResponse Start(EffectRequest request)
    {
        try
        {
            var current = GameplayData.CloverTicketsGet();
            // Requiring at least 5 keeps the result from going negative: 7 tickets become 2, while
            // 4 tickets are refused and left as they are.
            if (current < 5) return EffectResponse.Retry(request.ID);

            GameplayData.CloverTicketsAdd(-5, false);
            PriroTiaMod.ShowMsg(request.viewer,
                "<color=#FF6B6B>{viewer}</color> <color=#FFFFFF>took 5 clover tickets!</color>");
            return EffectResponse.Success(request.ID);
        }
        catch (Exception e)
        {
            PriroTiaMod.LogDebug($"effect error: {e}");
            return EffectResponse.Retry(request.ID);
        }
    }
}
