/*
 * Takes 50 cash by requesting a −50 balance change once the local balance shows at least 50.
 */
using ConnectorLib.JSON;
using Mirror;

namespace PriroTia.Delegates.Effects.Implementations;

[EffectAttribute("remove_cash_50")]
public class RemoveCash50 : Effect
{
    public RemoveCash50(PriroTiaMod mod, NetworkClient client) : base(mod, client)
    {
    }

    public override EffectResponse Start(EffectRequest request)
    {
        if (!GwyfMultiplayer.TryGetMoneyManager(out var money))
            return EffectResponse.Failure(request.ID, StandardErrors.Unavailable);
        // The literal 50 appears here, in the request and in the log text, so all three must
        // change together.
        if (money.balance < 50)
            return EffectResponse.Failure(request.ID, StandardErrors.InsufficientCurrency);

        GwyfMultiplayer.RequestChangeBalance(money, -50);
        GameStateManager.LogPriroTia("-$50 (CmdTryChangeBalance)");
        // Success means the change was requested, not that the new balance has been observed.
        return EffectResponse.Success(request.ID);
    }
}
