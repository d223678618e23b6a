/*
 * Takes 100 cash from the shared balance by asking the money manager for a −100 change, after
 * checking locally that the balance covers it.
 */
using ConnectorLib.JSON;
using Mirror;

namespace PriroTia.Delegates.Effects.Implementations;

[EffectAttribute("remove_cash_100")]
public class RemoveCash100 : Effect
{
    public RemoveCash100(PriroTiaMod mod, NetworkClient client) : base(mod, client)
    {
    }

    public override EffectResponse Start(EffectRequest request)
    {
        if (!GwyfMultiplayer.TryGetMoneyManager(out var money))
            return EffectResponse.Failure(request.ID, StandardErrors.Unavailable);
        // A balance of exactly 100 passes and would leave 0; a balance of 99 fails as insufficient
        // before any request is sent.
        if (money.balance < 100)
            return EffectResponse.Failure(request.ID, StandardErrors.InsufficientCurrency);

        GwyfMultiplayer.RequestChangeBalance(money, -100);
        GameStateManager.LogPriroTia("-$100 (CmdTryChangeBalance)");
        // Success is reported as soon as the request is sent; the shown code does not wait to see
        // the balance change.
        return EffectResponse.Success(request.ID);
    }
}
