/*
 * Resets shared cash and tickets through the money manager whenever one can be found, with no
 * other precondition.
 */
using ConnectorLib.JSON;

namespace PriroTia.Delegates.Effects.Implementations;

/// <summary>
/// CC trigger: <c>reset_balances</c>. Reset cash + tickets to built-in defaults
/// via <see cref="MoneyManager.CmdResetBalancesToDefault"/>.
/// </summary>
[EffectAttribute("reset_balances")]
public class ResetRunBalances : Effect
{
    public ResetRunBalances(PriroTiaMod mod, NetworkClient client) : base(mod, client)
    {
    }

    public override EffectResponse Start(EffectRequest request)
    {
        // A missing money manager is the only failure case.
        if (!GwyfMultiplayer.TryGetMoneyManager(out var money))
            return EffectResponse.Failure(request.ID, StandardErrors.Unavailable);

        // There is no balance check, so the reset is sent and success reported even when the
        // balances already equal their defaults.
        money.CmdResetBalancesToDefault();
        GameStateManager.LogPriroTia("Reset shared balances to defaults (CmdResetBalancesToDefault).");
        return EffectResponse.Success(request.ID);
    }
}
