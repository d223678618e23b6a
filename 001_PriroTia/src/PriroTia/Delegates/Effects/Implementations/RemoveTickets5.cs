/*
 * Takes five tickets through the money manager's ticket command, after checking locally that at
 * least five are held.
 */
using ConnectorLib.JSON;
using Mirror;

namespace PriroTia.Delegates.Effects.Implementations;

[EffectAttribute("remove_tickets_5")]
public class RemoveTickets5 : Effect
{
    public RemoveTickets5(PriroTiaMod mod, NetworkClient client) : base(mod, client)
    {
    }

    public override EffectResponse Start(EffectRequest request)
    {
        if (!GwyfMultiplayer.TryGetMoneyManager(out var money))
            return EffectResponse.Failure(request.ID, StandardErrors.Unavailable);
        // Four tickets fail as insufficient; five pass and would leave none.
        if (money.ticketBalance < 5)
            return EffectResponse.Failure(request.ID, StandardErrors.InsufficientCurrency);

        money.CmdTryChangeTicketBalance(-5);
        GameStateManager.LogPriroTia("-5 tickets (CmdTryChangeTicketBalance)");
        // The literal 5 is repeated in the check, the command and the log, so all three must
        // change together.
        return EffectResponse.Success(request.ID);
    }
}
