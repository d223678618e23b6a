/*
 * Takes two tickets through the money manager's ticket command, after checking locally that at
 * least two are held.
 */
using ConnectorLib.JSON;
using Mirror;

namespace PriroTia.Delegates.Effects.Implementations;

[EffectAttribute("remove_tickets_2")]
public class RemoveTickets2 : Effect
{
    /// <summary>
    /// Amount drives the check, the command argument and the log text, so one edit changes all
    /// three.
    /// </summary>
    private const long Amount = 2L;

    public RemoveTickets2(PriroTiaMod mod, NetworkClient client) : base(mod, client)
    {
    }

    public override EffectResponse Start(EffectRequest request)
    {
        if (!GwyfMultiplayer.TryGetMoneyManager(out var money))
            return EffectResponse.Failure(request.ID, StandardErrors.Unavailable);
        // Holding 1 ticket fails as insufficient; holding 2 passes and would leave 0.
        if (money.ticketBalance < Amount)
            return EffectResponse.Failure(request.ID, StandardErrors.InsufficientCurrency);

        money.CmdTryChangeTicketBalance(-Amount);
        GameStateManager.LogPriroTia($"-{Amount} tickets (CmdTryChangeTicketBalance)");
        return EffectResponse.Success(request.ID);
    }
}
