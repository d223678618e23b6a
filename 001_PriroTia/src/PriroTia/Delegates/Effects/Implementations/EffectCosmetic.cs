/*
 * Changes the local Mirror player's appearance through its PlayerCustomization component: it
 * clears hats, resets the outfit, or applies one random valid cosmetic id. Each effect fails with
 * ImplementationError when there is no active client or local player. It fails with ObjectNotFound
 * when the component, or for the random effect the list of cosmetic ids, is missing or empty.
 */
using ConnectorLib.JSON;
using UnityEngine;
using Random = UnityEngine.Random;

namespace PriroTia.Delegates.Effects.Implementations;

// --- Cosmetics (local client — Mirror client object) ---

[Effect("cosmetic_clear_hats")]
public class CosmeticClearHatsMe(PriroTiaMod mod, NetworkClient client) : Effect(mod, client)
{
	public override EffectResponse Start(EffectRequest request)
	{
		// If the client is inactive, the check stops early and localPlayer is never read.
		if (!Mirror.NetworkClient.active || Mirror.NetworkClient.localPlayer == null)
			return EffectResponse.Failure(request.ID, StandardErrors.ImplementationError);

		var pc = Mirror.NetworkClient.localPlayer.GetComponent<PlayerCustomization>();
		if (pc == null)
			return EffectResponse.Failure(request.ID, StandardErrors.ObjectNotFound);

		// Only the Hat category is cleared. Other cosmetic pieces are left as they are.
		pc.ClearCategory(CosmeticType.Hat);
		GameStateManager.LogPriroTia("Cosmetics: cleared hats for local player.");
		return EffectResponse.Success(request.ID);
	}
}

[Effect("cosmetic_reset_outfit")]
public class CosmeticResetOutfitMe(PriroTiaMod mod, NetworkClient client) : Effect(mod, client)
{
	public override EffectResponse Start(EffectRequest request)
	{
		if (!Mirror.NetworkClient.active || Mirror.NetworkClient.localPlayer == null)
			return EffectResponse.Failure(request.ID, StandardErrors.ImplementationError);

		var pc = Mirror.NetworkClient.localPlayer.GetComponent<PlayerCustomization>();
		if (pc == null)
			return EffectResponse.Failure(request.ID, StandardErrors.ObjectNotFound);

		pc.ResetCustomization();
		GameStateManager.LogPriroTia("Cosmetics: reset outfit for local player.");
		return EffectResponse.Success(request.ID);
	}
}

[Effect("cosmetic_random_piece")]
public class CosmeticRandomCosmeticMe(PriroTiaMod mod, NetworkClient client) : Effect(mod, client)
{
	public override EffectResponse Start(EffectRequest request)
	{
		if (!Mirror.NetworkClient.active || Mirror.NetworkClient.localPlayer == null)
			return EffectResponse.Failure(request.ID, StandardErrors.ImplementationError);

		var pc = Mirror.NetworkClient.localPlayer.GetComponent<PlayerCustomization>();
		if (pc == null)
			return EffectResponse.Failure(request.ID, StandardErrors.ObjectNotFound);

		var all = CosmeticDataManager.GetValidCosmeticIdsSorted();
		// This guard is needed because Random.Range(0, 0) returns 0, and all[0] on an empty array
		// would throw.
		if (all.Length == 0)
			return EffectResponse.Failure(request.ID, StandardErrors.ObjectNotFound);

		// The int overload of Random.Range excludes the upper bound. With 5 ids the index is 0 to
		// 4, so every id can be picked and the index never goes past the end.
		var id = all[Random.Range(0, all.Length)];
		// The Cmd prefix marks a Mirror command, which the client sends for the server to run.
		pc.CmdChangeCustomization(id, false);
		GameStateManager.LogPriroTia($"Cosmetics: random piece for local player (id {id}).");
		return EffectResponse.Success(request.ID);
	}
}
