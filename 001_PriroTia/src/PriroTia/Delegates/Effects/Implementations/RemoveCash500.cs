/*
 * Takes 500 cash by requesting a −500 balance change, after checking locally that the balance is
 * at least 500.
 */
using ConnectorLib.JSON;

namespace PriroTia.Delegates.Effects.Implementations;

[EffectAttribute("remove_cash_500")]
public class RemoveCash500 : Effect
{
    /// <summary>
    /// Amount is used by the check, the request and the log, so changing it updates all three at
    /// once.
    /// </summary>
    private const long Amount = 500L;

    public RemoveCash500(PriroTiaMod mod, NetworkClient client) : base(mod, client)
    {
    }

    public override EffectResponse Start(EffectRequest request)
    {
        if (!GwyfMultiplayer.TryGetMoneyManager(out var money))
            return EffectResponse.Failure(request.ID, StandardErrors.Unavailable);
        // 499 fails as insufficient; 500 passes and would leave 0.
        if (money.balance < Amount)
            return EffectResponse.Failure(request.ID, StandardErrors.InsufficientCurrency);

        // Negated here, so a positive Amount always asks for a decrease.
        GwyfMultiplayer.RequestChangeBalance(money, -Amount);
        GameStateManager.LogPriroTia($"-${Amount} (requested on server via CmdTryChangeBalance)");

        return EffectResponse.Success(request.ID);
    }
}
