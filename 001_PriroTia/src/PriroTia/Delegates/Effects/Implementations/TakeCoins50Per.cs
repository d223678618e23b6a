/*
 * Halves the player's coins for "takecoins50per" by subtracting half of the current amount, but
 * only when the player holds at least 100 coins. Smaller amounts get Retry.
 */
using System;
using ConnectorLib.JSON;

namespace PriroTia.Delegates.Effects.Implementations;

[Effect("takecoins50per")]
public class TakeCoins50Per : Effect
{
    public TakeCoins50Per(PriroTiaMod mod, NetworkClient client) : base(mod, client)
    {
    }

    public override EffectResponse Start(EffectRequest request)
    {
        try
        {
            var current = GameplayData.CoinsGet();
            if (current < 100) return EffectResponse.Retry(request.ID);

            // Unary minus applies before the division, so 200 coins gives -100 and leaves 100.
            GameplayData.CoinsAdd(-current / 2);
            PriroTiaMod.ShowMsg(request.viewer,
                "<color=#FF6B6B>{viewer}</color> <color=#FFFFFF>gave you -50% coins!</color>");
            return EffectResponse.Success(request.ID);
        }
        catch (Exception e)
        {
            PriroTiaMod.LogDebug($"effect error: {e}");
            return EffectResponse.Retry(request.ID);
        }
    }
}
