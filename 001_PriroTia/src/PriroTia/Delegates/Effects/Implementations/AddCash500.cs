/*
 * PriroTia effect that asks the game's money manager to add 500 cash through
 * GwyfMultiplayer.RequestChangeBalance.
 */
namespace PriroTia.Delegates.Effects.Implementations;

/// <summary>
/// Increases the cash of the player. Intended for dedicated servers: change requests are sent on the
/// local client, while <see cref="MoneyManager.ChangeBalance"/> must run on the server instance.
/// </summary>
[Effect("add_cash_500")]
public class AddCash500(PriroTiaMod mod, NetworkClient client) : Effect(mod, client)
{
    /// <summary>
    /// Used for both the request and the log text, so the two always report the same amount.
    /// </summary>
    private const long Amount = 500L;

    public override EffectResponse Start(EffectRequest request)
    {
        // Fails with TypeUnavailable when no money manager is found, and sends no request.
        if (!GwyfMultiplayer.TryGetMoneyManager(out var m))
            return EffectResponse.Failure(request.ID, StandardErrors.TypeUnavailable);

        GwyfMultiplayer.RequestChangeBalance(m, Amount);
        GameStateManager.LogPriroTia($"+${Amount} (requested on server via CmdTryChangeBalance)");
        // Success means the request was issued, not that the balance has changed.
        return EffectResponse.Success(request.ID);
    }
}
