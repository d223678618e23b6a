/*
 * Handles the run-reset upgrade and the item spawns for the streamer. The reset goes through the
 * same streamer network call as the other upgrades. Each spawn first looks up the spawnable for
 * one PriroTiaSpawnItemKind, then asks GwyfItemSpawnHelper to place it near the local
 * streamer. The success log shows whether the spawn happened on the host or was sent to the host
 * as a request.
 */
using ConnectorLib.JSON;
using UnityEngine;

namespace PriroTia.Delegates.Effects.Implementations;

[Effect("upgrade_reset_run")]
public class UpgradeResetRun(PriroTiaMod mod, NetworkClient client) : Effect(mod, client)
{
	public override EffectResponse Start(EffectRequest request)
	{
		if (!PriroTiaStreamerEffectNetwork.TryRunForLocalStreamer(PriroTiaStreamerEffectOp.UpgradeResetRun, out var err))
		{
			if (!string.IsNullOrEmpty(err))
				PriroTiaMod.Instance.Logger.LogWarning(err);
			// Unlike the other streamer ops, a non-empty err is sent back to the caller as the
			// failure message. An empty err falls back to ImplementationError.
			return string.IsNullOrEmpty(err)
				? EffectResponse.Failure(request.ID, StandardErrors.ImplementationError)
				: EffectResponse.Failure(request.ID, err);
		}

		// Success here writes no log line of its own.
		return EffectResponse.Success(request.ID);
	}
}

[Effect("spawn_bat", true)]
public class ItemGiveBatMe(PriroTiaMod mod, NetworkClient client) : Effect(mod, client)
{
	public override EffectResponse Start(EffectRequest request)
	{
		// If the lookup fails, the effect reports ObjectNotFound before any spawn is attempted,
		// which keeps it apart from a spawn that was tried and failed.
		var spawnable = GwyfItemSpawnHelper.ResolveSpawnable(PriroTiaSpawnItemKind.Bat);
		if (spawnable == null)
			return EffectResponse.Failure(request.ID, StandardErrors.ObjectNotFound);
		// The same kind is passed to both calls. The first out value is discarded and only err is
		// kept.
		if (!GwyfItemSpawnHelper.TrySpawnItemNearLocalStreamer(spawnable, PriroTiaSpawnItemKind.Bat, out _, out var err))
		{
			if (!string.IsNullOrEmpty(err))
				PriroTiaMod.Instance.Logger.LogWarning(err);
			return EffectResponse.Failure(request.ID, StandardErrors.ImplementationError);
		}

		// NetworkServer.active picks the wording. A client logs success once its request is sent,
		// before the host has spawned anything.
		GameStateManager.LogPriroTia("Item: bat spawned nearby (" + (Mirror.NetworkServer.active ? "host" : "request sent to host") + ").");
		return EffectResponse.Success(request.ID);
	}
}

[Effect("spawn_drink", true)]
public class ItemGiveDrinkMe(PriroTiaMod mod, NetworkClient client) : Effect(mod, client)
{
	public override EffectResponse Start(EffectRequest request)
	{
		var spawnable = GwyfItemSpawnHelper.ResolveSpawnable(PriroTiaSpawnItemKind.Drink);
		if (spawnable == null)
			return EffectResponse.Failure(request.ID, StandardErrors.ObjectNotFound);
		if (!GwyfItemSpawnHelper.TrySpawnItemNearLocalStreamer(spawnable, PriroTiaSpawnItemKind.Drink, out _, out var err))
		{
			if (!string.IsNullOrEmpty(err))
				PriroTiaMod.Instance.Logger.LogWarning(err);
			return EffectResponse.Failure(request.ID, StandardErrors.ImplementationError);
		}

		GameStateManager.LogPriroTia("Item: drink spawned nearby (" + (Mirror.NetworkServer.active ? "host" : "request sent to host") + ").");
		return EffectResponse.Success(request.ID);
	}
}

[Effect("spawn_immunity_cross", true)]
public class ItemGiveImmunityCrossMe(PriroTiaMod mod, NetworkClient client) : Effect(mod, client)
{
	public override EffectResponse Start(EffectRequest request)
	{
		var spawnable = GwyfItemSpawnHelper.ResolveSpawnable(PriroTiaSpawnItemKind.ImmunityCross);
		if (spawnable == null)
			return EffectResponse.Failure(request.ID, StandardErrors.ObjectNotFound);
		if (!GwyfItemSpawnHelper.TrySpawnItemNearLocalStreamer(spawnable, PriroTiaSpawnItemKind.ImmunityCross, out _, out var err))
		{
			if (!string.IsNullOrEmpty(err))
				PriroTiaMod.Instance.Logger.LogWarning(err);
			return EffectResponse.Failure(request.ID, StandardErrors.ImplementationError);
		}

		GameStateManager.LogPriroTia("Item: immunity cross spawned nearby (" + (Mirror.NetworkServer.active ? "host" : "request sent to host") + ").");
		return EffectResponse.Success(request.ID);
	}
}

[Effect("spawn_microphone", true)]
public class ItemGiveMicrophoneMe(PriroTiaMod mod, NetworkClient client) : Effect(mod, client)
{
	public override EffectResponse Start(EffectRequest request)
	{
		var spawnable = GwyfItemSpawnHelper.ResolveSpawnable(PriroTiaSpawnItemKind.Microphone);
		if (spawnable == null)
			return EffectResponse.Failure(request.ID, StandardErrors.ObjectNotFound);
		if (!GwyfItemSpawnHelper.TrySpawnItemNearLocalStreamer(spawnable, PriroTiaSpawnItemKind.Microphone, out _, out var err))
		{
			if (!string.IsNullOrEmpty(err))
				PriroTiaMod.Instance.Logger.LogWarning(err);
			return EffectResponse.Failure(request.ID, StandardErrors.ImplementationError);
		}

		GameStateManager.LogPriroTia("Item: microphone spawned nearby (" + (Mirror.NetworkServer.active ? "host" : "request sent to host") + ").");
		return EffectResponse.Success(request.ID);
	}
}
