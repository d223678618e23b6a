/*
 * Clears the whole amount deposited toward the debt for "takedebt100" by setting the deposit to
 * zero. It is refused with Retry when nothing has been deposited, so a success always removes a
 * positive amount. Exceptions are logged and also answered with Retry.
 */
using System;
using ConnectorLib.JSON;

namespace PriroTia.Delegates.Effects.Implementations;

[Effect("takedebt100")]
public class TakeDebt100 : Effect
{
    public TakeDebt100(PriroTiaMod mod, NetworkClient client) : base(mod, client)
    {
    }

    public override EffectResponse Start(EffectRequest request)
    {
        try
        {
            var debt = GameplayData.DebtGet();
            var deposit = GameplayData.DepositGet();
            if (deposit <= 0) return EffectResponse.Retry(request.ID);

            GameplayData.DepositSet(0);
            PriroTiaMod.ShowMsg(request.viewer,
                "<color=#FF6B6B>{viewer}</color> <color=#FFFFFF>reset your debt payment!</color>");
            return EffectResponse.Success(request.ID);
        }
        catch (Exception e)
        {
            PriroTiaMod.LogDebug($"effect error: {e}");
            return EffectResponse.Retry(request.ID);
        }
    }
}
