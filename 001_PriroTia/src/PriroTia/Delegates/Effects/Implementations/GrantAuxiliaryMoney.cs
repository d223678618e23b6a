/*
 * Gives auxiliary money through GameManager.ServerGetAuxiliaryMoney, and only on the host. On a
 * client it fails with ImplementationError, and with no GameManager instance it fails with
 * ObjectNotFound.
 */
using ConnectorLib.JSON;

namespace PriroTia.Delegates.Effects.Implementations;

// --- Game / host ---

[Effect("grant_auxiliary_money")]
public class GrantAuxiliaryMoney(PriroTiaMod mod, NetworkClient client) : Effect(mod, client)
{
	public override EffectResponse Start(EffectRequest request)
	{
		if (!Mirror.NetworkServer.active)
			return EffectResponse.Failure(request.ID, StandardErrors.ImplementationError);
		var gm = GameManager.Instance;
		if (gm == null)
			return EffectResponse.Failure(request.ID, StandardErrors.ObjectNotFound);
		gm.ServerGetAuxiliaryMoney();
		GameStateManager.LogPriroTia("ServerGetAuxiliaryMoney (host only)");
		return EffectResponse.Success(request.ID);
	}
}
