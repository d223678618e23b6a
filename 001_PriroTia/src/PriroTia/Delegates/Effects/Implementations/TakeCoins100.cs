/*
 * Subtracts a flat 100 coins for "takecoins100" and refuses with Retry when fewer than 100 are
 * held, so this effect can't take the balance below zero.
 */
using System;
using ConnectorLib.JSON;

namespace PriroTia.Delegates.Effects.Implementations;

[Effect("takecoins100")]
public class TakeCoins100 : Effect
{
    public TakeCoins100(PriroTiaMod mod, NetworkClient client) : base(mod, client)
    {
    }

    public override EffectResponse Start(EffectRequest request)
    {
        try
        {
            var current = GameplayData.CoinsGet();
            // Example: 250 coins passes and leaves 150, while 99 coins is refused with no change
            // and no message.
            if (current < 100) return EffectResponse.Retry(request.ID);

            GameplayData.CoinsAdd(-100);
            PriroTiaMod.ShowMsg(request.viewer,
                "<color=#FF6B6B>{viewer}</color> <color=#FFFFFF>took 100 coins!</color>");
            return EffectResponse.Success(request.ID);
        }
        catch (Exception e)
        {
            PriroTiaMod.LogDebug($"effect error: {e}");
            return EffectResponse.Retry(request.ID);
        }
    }
}
