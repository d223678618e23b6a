/*
 * PriroTia effect that asks the game's money manager to add 1000 cash through
 * GwyfMultiplayer.RequestChangeBalance.
 */
namespace PriroTia.Delegates.Effects.Implementations;

/// <summary>
/// Increases the cash of the player. Intended for dedicated servers: change requests are sent on the
/// local client, while <see cref="MoneyManager.ChangeBalance"/> must run on the server instance.
/// </summary>
[Effect("add_cash_1000")]
public class AddCash1000(PriroTiaMod mod, NetworkClient client) : Effect(mod, client)
{
    public override EffectResponse Start(EffectRequest request)
    {
        // Fails with TypeUnavailable when no money manager is found, and sends no request.
        if (!GwyfMultiplayer.TryGetMoneyManager(out var m))
            return EffectResponse.Failure(request.ID, StandardErrors.TypeUnavailable);

        GwyfMultiplayer.RequestChangeBalance(m, 1000L);
        GameStateManager.LogPriroTia("+$1000 (CmdTryChangeBalance)");
        // Success means the request was issued. The method neither waits for nor confirms the
        // balance change.
        return EffectResponse.Success(request.ID);
    }
}
