/*
 * Turns viewer requests into streamer buffs, upgrades and timed changes to casino tables. Each
 * buff and upgrade class passes one fixed op to
 * PriroTiaStreamerEffectNetwork.TryRunForLocalStreamer and reports ImplementationError if the
 * call returns false. The timed casino classes act only while Mirror's server is active. Their
 * Start opens a session keyed by request.ID and starts the HUD countdown. Their Stop ends that
 * same session on the host, or on a client sends a timed stop to the host. Oops max bets also
 * re-pushes stakes from Tick for as long as it runs.
 */
using ConnectorLib.JSON;
using UnityEngine;

namespace PriroTia.Delegates.Effects.Implementations;

// --- Buffs: drunk + immunity (15s) ---

[Effect("buff_drink_tipsy", 15f, true)]
public class BuffDrinkTipsy15s(PriroTiaMod mod, NetworkClient client) : Effect(mod, client)
{
	public override EffectResponse Start(EffectRequest request)
	{
		// The enum value is the only thing that differs between these buff and upgrade classes. A
		// false result with an empty err still fails; it just skips the warning.
		if (!PriroTiaStreamerEffectNetwork.TryRunForLocalStreamer(PriroTiaStreamerEffectOp.BuffDrinkTipsy15s, out var err))
		{
			if (!string.IsNullOrEmpty(err))
				PriroTiaMod.Instance.Logger.LogWarning(err);
			// The err text is only logged here, and the caller gets the generic
			// ImplementationError. UpgradeResetRun is different: it returns err as the failure
			// message.
			return EffectResponse.Failure(request.ID, StandardErrors.ImplementationError);
		}

		GameStateManager.LogPriroTia("Buff: drink-style tipsy + voice wobble (15s) for streamer.");
		return EffectResponse.Success(request.ID);
	}
}

[Effect("buff_immunity", 15f, true)]
public class BuffImmunity15s(PriroTiaMod mod, NetworkClient client) : Effect(mod, client)
{
	public override EffectResponse Start(EffectRequest request)
	{
		if (!PriroTiaStreamerEffectNetwork.TryRunForLocalStreamer(PriroTiaStreamerEffectOp.BuffImmunity15s, out var err))
		{
			if (!string.IsNullOrEmpty(err))
				PriroTiaMod.Instance.Logger.LogWarning(err);
			return EffectResponse.Failure(request.ID, StandardErrors.ImplementationError);
		}

		GameStateManager.LogPriroTia("Buff: Immunity (15s) for streamer.");
		return EffectResponse.Success(request.ID);
	}
}

[Effect("buff_inspiring_melody", 15f, true)]
public class BuffInspiringMelody15s(PriroTiaMod mod, NetworkClient client) : Effect(mod, client)
{
	public override EffectResponse Start(EffectRequest request)
	{
		if (!PriroTiaStreamerEffectNetwork.TryRunForLocalStreamer(PriroTiaStreamerEffectOp.BuffInspiringMelody15s, out var err))
		{
			if (!string.IsNullOrEmpty(err))
				PriroTiaMod.Instance.Logger.LogWarning(err);
			return EffectResponse.Failure(request.ID, StandardErrors.ImplementationError);
		}

		GameStateManager.LogPriroTia("Buff: Inspiring Melody (15s) for streamer.");
		return EffectResponse.Success(request.ID);
	}
}

// --- Upgrades ---

[Effect("upgrade_bonus_draw_boost")]
public class UpgradeBonusDrawBoost(PriroTiaMod mod, NetworkClient client) : Effect(mod, client)
{
	public override EffectResponse Start(EffectRequest request)
	{
		if (!PriroTiaStreamerEffectNetwork.TryRunForLocalStreamer(PriroTiaStreamerEffectOp.UpgradeBonusDraw, out var err))
		{
			if (!string.IsNullOrEmpty(err))
				PriroTiaMod.Instance.Logger.LogWarning(err);
			return EffectResponse.Failure(request.ID, StandardErrors.ImplementationError);
		}

		GameStateManager.LogPriroTia("Upgrades: +Bonus Draw for streamer.");
		return EffectResponse.Success(request.ID);
	}
}

[Effect("upgrade_gamblers_confidence_boost")]
public class UpgradeGamblersConfidenceBoost(PriroTiaMod mod, NetworkClient client) : Effect(mod, client)
{
	public override EffectResponse Start(EffectRequest request)
	{
		if (!PriroTiaStreamerEffectNetwork.TryRunForLocalStreamer(PriroTiaStreamerEffectOp.UpgradeBuffGamblersConfidence, out var err))
		{
			if (!string.IsNullOrEmpty(err))
				PriroTiaMod.Instance.Logger.LogWarning(err);
			return EffectResponse.Failure(request.ID, StandardErrors.ImplementationError);
		}

		GameStateManager.LogPriroTia("Upgrades: +Gamblers Confidence for streamer.");
		return EffectResponse.Success(request.ID);
	}
}

[Effect("upgrade_insurance_boost")]
public class UpgradeInsuranceBoost(PriroTiaMod mod, NetworkClient client) : Effect(mod, client)
{
	public override EffectResponse Start(EffectRequest request)
	{
		if (!PriroTiaStreamerEffectNetwork.TryRunForLocalStreamer(PriroTiaStreamerEffectOp.UpgradeInsurance, out var err))
		{
			if (!string.IsNullOrEmpty(err))
				PriroTiaMod.Instance.Logger.LogWarning(err);
			return EffectResponse.Failure(request.ID, StandardErrors.ImplementationError);
		}

		GameStateManager.LogPriroTia("Upgrades: +Insurance for streamer.");
		return EffectResponse.Success(request.ID);
	}
}

[Effect("upgrade_stakeholder_boost")]
public class UpgradeStakeholderBoost(PriroTiaMod mod, NetworkClient client) : Effect(mod, client)
{
	public override EffectResponse Start(EffectRequest request)
	{
		if (!PriroTiaStreamerEffectNetwork.TryRunForLocalStreamer(PriroTiaStreamerEffectOp.UpgradeStakeholder, out var err))
		{
			if (!string.IsNullOrEmpty(err))
				PriroTiaMod.Instance.Logger.LogWarning(err);
			return EffectResponse.Failure(request.ID, StandardErrors.ImplementationError);
		}

		GameStateManager.LogPriroTia("Upgrades: +Stakeholder for streamer.");
		return EffectResponse.Success(request.ID);
	}
}

// --- Timed casino ---

[Effect("casino_hot_table", 30f, "casino_hot_table", "casino_house_crush")]
public class CasinoHotTable30s(PriroTiaMod mod, NetworkClient client) : Effect(mod, client)
{
	/// <summary>
	/// Both values go to BeginEstimatedScaleSession together. The start log reports them as a
	/// multiplier and a cap, for example "x2.15 (cap 3.25)".
	/// </summary>
	private const float Scale = 2.15f;
	private const float MaxEstimated = 3.25f;

	public override EffectResponse Start(EffectRequest request)
	{
		// On a client, Start reports success without touching the tables. Stop on that client
		// sends ClientSendTimedStop with the same request.ID.
		if (!Mirror.NetworkServer.active)
			return EffectResponse.Success(request.ID);
		// Keying the session by request.ID lets Stop restore exactly this session through
		// RestoreEstimatedSession(request.ID).
		CasinoTimedOdds.BeginEstimatedScaleSession(request.ID, Scale, MaxEstimated);
		GameStateManager.LogPriroTia($"Casino: hot table x{Scale} (cap {MaxEstimated}) 30s (host).");
		// request.duration is in milliseconds and is converted to seconds for the HUD. For
		// example, 45000 becomes 45f. A null, zero or negative duration falls back to 30 seconds.
		PriroTiaTimedCasinoHud.AfterHostLocalTimedStart(
			"casino_hot_table",
			request.ID,
			request.duration is > 0 ? request.duration.Value / 1000f : 30f);
		return EffectResponse.Success(request.ID);
	}

	public override EffectResponse Stop(EffectRequest request)
	{
		// The host restores its own session. A client never opened one, so it forwards the stop to
		// the host instead.
		if (Mirror.NetworkServer.active)
			CasinoTimedOdds.RestoreEstimatedSession(request.ID);
		else
			PriroTiaHostCcRelay.ClientSendTimedStop(request.ID);
		GameStateManager.LogPriroTia("Casino: hot table ended — restored table estimates.");
		return EffectResponse.Finished(request.ID);
	}
}

[Effect("casino_house_crush", 30f, "casino_house_crush", "casino_hot_table")]
public class CasinoHouseCrush30s(PriroTiaMod mod, NetworkClient client) : Effect(mod, client)
{
	/// <summary>
	/// Passed as one uniform value to every table through BeginEstimatedUniformSession, rather than
	/// scaling each table's current estimate as hot table does.
	/// </summary>
	private const float CrushEstimated = 0.04f;

	public override EffectResponse Start(EffectRequest request)
	{
		if (!Mirror.NetworkServer.active)
			return EffectResponse.Success(request.ID);
		CasinoTimedOdds.BeginEstimatedUniformSession(request.ID, CrushEstimated);
		GameStateManager.LogPriroTia($"Casino: house crush (~{CrushEstimated} est) 30s (host).");
		PriroTiaTimedCasinoHud.AfterHostLocalTimedStart(
			"casino_house_crush",
			request.ID,
			request.duration is > 0 ? request.duration.Value / 1000f : 30f);
		return EffectResponse.Success(request.ID);
	}

	public override EffectResponse Stop(EffectRequest request)
	{
		if (Mirror.NetworkServer.active)
			CasinoTimedOdds.RestoreEstimatedSession(request.ID);
		else
			PriroTiaHostCcRelay.ClientSendTimedStop(request.ID);
		GameStateManager.LogPriroTia("Casino: house crush ended — restored table estimates.");
		return EffectResponse.Finished(request.ID);
	}
}

[Effect("casino_maxbet_surge", 30f, "casino_maxbet_surge", "casino_oops_max_bets")]
public class CasinoMaxBetSurge30s(PriroTiaMod mod, NetworkClient client) : Effect(mod, client)
{
	/// <summary>
	/// Factor and MaxMult are doubles because BeginMaxBetScaleSession takes them as doubles. The
	/// log reports them as "x2 (cap 4)".
	/// </summary>
	private const double Factor = 2.0;
	private const double MaxMult = 4.0;

	public override EffectResponse Start(EffectRequest request)
	{
		if (!Mirror.NetworkServer.active)
			return EffectResponse.Success(request.ID);
		CasinoTimedOdds.BeginMaxBetScaleSession(request.ID, Factor, MaxMult);
		GameStateManager.LogPriroTia($"Casino: max-bet surge x{Factor} (cap {MaxMult}) 30s (host).");
		PriroTiaTimedCasinoHud.AfterHostLocalTimedStart(
			"casino_maxbet_surge",
			request.ID,
			request.duration is > 0 ? request.duration.Value / 1000f : 30f);
		return EffectResponse.Success(request.ID);
	}

	public override EffectResponse Stop(EffectRequest request)
	{
		if (Mirror.NetworkServer.active)
			CasinoTimedOdds.RestoreMaxBetSession(request.ID);
		else
			PriroTiaHostCcRelay.ClientSendTimedStop(request.ID);
		GameStateManager.LogPriroTia("Casino: max-bet surge ended — restored multipliers.");
		return EffectResponse.Finished(request.ID);
	}
}

[Effect("casino_oops_max_bets", 30f, "casino_oops_max_bets", "casino_maxbet_surge")]
public class CasinoOopsMaxBets30s(PriroTiaMod mod, NetworkClient client) : Effect(mod, client)
{
	/// <summary>Re-push stakes on a short cadence so host Update / round resets cannot hide a single early-frame push.</summary>
	private const float RetriggerSeconds = 0.4f;

	/// <summary>
	/// Holds the seconds since the last push. It lives on the effect instance and is reset by each
	/// Start.
	/// </summary>
	private float _accum;

	public override EffectResponse Start(EffectRequest request)
	{
		if (!Mirror.NetworkServer.active)
			return EffectResponse.Success(request.ID);
		// The gate session opens before the first push and closes only in Stop on the host.
		CasinoOopsMaxBetsGate.BeginSession();
		// Seeding the counter with RetriggerSeconds makes the first Tick push straight away. For
		// example, 0.4 + 0.016 = 0.416, which is at least 0.4, so the push runs and the counter
		// resets to 0. After that, pushes come about every 0.4 seconds.
		_accum = RetriggerSeconds;
		// The return value is the number of tables pushed. It is only used for the start log.
		int pushed = CasinoBetMaxPusher.PushAllTablesToAffordableMax();
		GameStateManager.LogPriroTia($"Casino: oops max bets 30s — pushed {pushed} table(s) on start (host).");
		PriroTiaTimedCasinoHud.AfterHostLocalTimedStart(
			"casino_oops_max_bets",
			request.ID,
			request.duration is > 0 ? request.duration.Value / 1000f : 30f);
		return EffectResponse.Success(request.ID);
	}

	public override EffectResponse? Tick(EffectRequest request)
	{
		// Tick always returns null, so it never ends the effect itself. Ending comes through Stop.
		if (!Mirror.NetworkServer.active)
			return null;
		_accum += PriroTiaMod.DeltaTime;
		if (_accum < RetriggerSeconds)
			return null;
		// Resetting to 0 instead of subtracting 0.4 drops any leftover time. A long frame
		// therefore never causes two pushes in a row.
		_accum = 0f;
		CasinoBetMaxPusher.PushAllTablesToAffordableMax();
		return null;
	}

	public override EffectResponse Stop(EffectRequest request)
	{
		if (Mirror.NetworkServer.active)
			CasinoOopsMaxBetsGate.EndSession();
		else
			PriroTiaHostCcRelay.ClientSendTimedStop(request.ID);
		// Only the gate session ends here. Stakes pushed during the window stay exactly as the
		// keypads last had them.
		GameStateManager.LogPriroTia("Casino: oops max bets window ended (no bet restore — tables keep last keypad state).");
		return EffectResponse.Finished(request.ID);
	}
}
