/*
 * Removes a quarter of the debt from the deposit for "takedebt25". The quarter is worked out from
 * the debt total, not from the deposit.
 */
using System;
using ConnectorLib.JSON;

namespace PriroTia.Delegates.Effects.Implementations;

[Effect("takedebt25")]
public class TakeDebt25 : Effect
{
    public TakeDebt25(PriroTiaMod mod, NetworkClient client) : base(mod, client)
    {
    }

    public override EffectResponse Start(EffectRequest request)
    {
        try
        {
            var debt = GameplayData.DebtGet();
            var deposit = GameplayData.DepositGet();
            // Example: with a debt of 400 the step is 100, so a deposit of 150 passes and drops to
            // 50, while a deposit of 80 is refused.
            if (deposit < debt / 4) return EffectResponse.Retry(request.ID);

            GameplayData.DepositAdd(-debt / 4);
            PriroTiaMod.ShowMsg(request.viewer,
                "<color=#FF6B6B>{viewer}</color> <color=#FFFFFF>took 25% of your debt payment!</color>");
            return EffectResponse.Success(request.ID);
        }
        catch (Exception e)
        {
            PriroTiaMod.LogDebug($"effect error: {e}");
            return EffectResponse.Retry(request.ID);
        }
    }
}
