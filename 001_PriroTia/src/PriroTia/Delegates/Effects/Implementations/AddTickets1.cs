/*
 * PriroTia effect that asks the game's money manager for 1 more ticket.
 */
namespace PriroTia.Delegates.Effects.Implementations;

/// <summary>
/// Increases tickets for the player. Intended for dedicated servers: change requests are sent on the
/// local client, while ticket balance changes must run on the server instance.
/// </summary>
[Effect("add_tickets_1")]
public class AddTickets1(PriroTiaMod mod, NetworkClient client) : Effect(mod, client)
{
    public override EffectResponse Start(EffectRequest request)
    {
        // Fails with TypeUnavailable when no money manager is found, and sends no request.
        if (!GwyfMultiplayer.TryGetMoneyManager(out var m))
            return EffectResponse.Failure(request.ID, StandardErrors.TypeUnavailable);

        // Calls the manager's command method directly rather than going through a GwyfMultiplayer
        // helper as the cash effects do.
        m.CmdTryChangeTicketBalance(1L);
        GameStateManager.LogPriroTia("+1 ticket (CmdTryChangeTicketBalance)");
        return EffectResponse.Success(request.ID);
    }
}
