/*
 * PriroTia effect that asks the game's money manager for 2 more tickets.
 */
namespace PriroTia.Delegates.Effects.Implementations;

/// <summary>
/// Increases tickets for the player. Intended for dedicated servers: change requests are sent on the
/// local client, while ticket balance changes must run on the server instance.
/// </summary>
[Effect("add_tickets_2")]
public class AddTickets2(PriroTiaMod mod, NetworkClient client) : Effect(mod, client)
{
    /// <summary>
    /// Shared by the request and the log text, so both always show the same count.
    /// </summary>
    private const long Amount = 2L;

    public override EffectResponse Start(EffectRequest request)
    {
        // Fails with TypeUnavailable when no money manager is found, and sends no request.
        if (!GwyfMultiplayer.TryGetMoneyManager(out var m))
            return EffectResponse.Failure(request.ID, StandardErrors.TypeUnavailable);

        m.CmdTryChangeTicketBalance(Amount);
        GameStateManager.LogPriroTia($"+{Amount} tickets (CmdTryChangeTicketBalance)");
        // Success means the command was sent, not that the ticket balance has changed.
        return EffectResponse.Success(request.ID);
    }
}
