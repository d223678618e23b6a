/*
 * Takes one ticket by calling the money manager's ticket command with −1, after a local check that
 * at least one ticket is held.
 */
using ConnectorLib.JSON;
using Mirror;

namespace PriroTia.Delegates.Effects.Implementations;

[EffectAttribute("remove_tickets_1")]
public class RemoveTickets1 : Effect
{
    public RemoveTickets1(PriroTiaMod mod, NetworkClient client) : base(mod, client)
    {
    }

    public override EffectResponse Start(EffectRequest request)
    {
        if (!GwyfMultiplayer.TryGetMoneyManager(out var money))
            return EffectResponse.Failure(request.ID, StandardErrors.Unavailable);
        // Zero tickets fails as insufficient; exactly one passes and would leave none.
        if (money.ticketBalance < 1)
            return EffectResponse.Failure(request.ID, StandardErrors.InsufficientCurrency);

        money.CmdTryChangeTicketBalance(-1);
        GameStateManager.LogPriroTia("-1 ticket (CmdTryChangeTicketBalance)");
        // Success is returned once the command is sent, without waiting for the ticket balance to
        // change.
        return EffectResponse.Success(request.ID);
    }
}
