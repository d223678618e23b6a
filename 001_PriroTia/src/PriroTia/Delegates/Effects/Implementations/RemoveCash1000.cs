/*
 * Takes 1000 cash by requesting a −1000 balance change, after a local check that the current
 * balance is at least that much.
 */
using ConnectorLib.JSON;

namespace PriroTia.Delegates.Effects.Implementations;

[EffectAttribute("remove_cash_1000")]
public class RemoveCash1000 : Effect
{
    public RemoveCash1000(PriroTiaMod mod, NetworkClient client) : base(mod, client)
    {
    }

    public override EffectResponse Start(EffectRequest request)
    {
        if (!GwyfMultiplayer.TryGetMoneyManager(out var money))
            return EffectResponse.Failure(request.ID, StandardErrors.Unavailable);
        // 999 fails here as insufficient; 1000 passes and would bring the balance to 0.
        if (money.balance < 1000)
            return EffectResponse.Failure(request.ID, StandardErrors.InsufficientCurrency);

        GwyfMultiplayer.RequestChangeBalance(money, -1000);
        GameStateManager.LogPriroTia("-$1000 (CmdTryChangeBalance)");
        // The response does not wait for the requested change to land on the balance.
        return EffectResponse.Success(request.ID);
    }
}
