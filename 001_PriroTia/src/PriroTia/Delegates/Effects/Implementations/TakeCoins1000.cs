/*
 * Subtracts a flat 1000 coins for "takecoins1000" after checking that the balance covers it.
 * Otherwise, or on any exception, the request is answered with Retry.
 */
using System;
using ConnectorLib.JSON;

namespace PriroTia.Delegates.Effects.Implementations;

[Effect("takecoins1000")]
public class TakeCoins1000 : Effect
{
    public TakeCoins1000(PriroTiaMod mod, NetworkClient client) : base(mod, client)
    {
    }

    public override EffectResponse Start(EffectRequest request)
    {
        try
        {
            var current = GameplayData.CoinsGet();
            // Example: 1200 coins passes and leaves 200, while 999 is refused and no message is
            // shown.
            if (current < 1000) return EffectResponse.Retry(request.ID);

            GameplayData.CoinsAdd(-1000);
            PriroTiaMod.ShowMsg(request.viewer,
                "<color=#FF6B6B>{viewer}</color> <color=#FFFFFF>took 1000 coins!</color>");
            return EffectResponse.Success(request.ID);
        }
        catch (Exception e)
        {
            PriroTiaMod.LogDebug($"effect error: {e}");
            return EffectResponse.Retry(request.ID);
        }
    }
}
