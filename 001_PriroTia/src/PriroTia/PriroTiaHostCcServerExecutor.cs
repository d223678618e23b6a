/*
 * Applies relayed effects on the host. TryInstant dispatches the three instant codes to their core
 * methods, while TryTimedStart and TimedStop start and end casino sessions through
 * PriroTiaHostTimedRelaySessions. CodeString converts an effect code to the string used in effect
 * requests, in relay logs and by the casino gate. Each instant core looks up the networked
 * GameManager and returns ExecutionFailed when a required object is missing.
 */
using ConnectorLib.JSON;
using UnityEngine;

namespace PriroTia;

/// <summary>Server-authoritative CC application for host-choice effects.</summary>
internal static class PriroTiaHostCcServerExecutor
{
    internal static EffectResponse TryInstant(PriroTiaHostCcEffectCode code, uint requestId)
    {
        // A request object is built so the core methods, which take an EffectRequest, can run with
        // the relayed id and the code's string.
        EffectRequest req = new()
        {
            id = requestId,
            code = CodeString(code),
        };
        // Timed casino codes and None fall through to InvalidParameters here; starting them goes
        // through TryTimedStart.
        return code switch
        {
            PriroTiaHostCcEffectCode.AddDayTime => AddDayTimeCore(req),
            PriroTiaHostCcEffectCode.RemoveDayTime => RemoveDayTimeCore(req),
            PriroTiaHostCcEffectCode.GrantAuxiliaryMoney => GrantAuxiliaryMoneyCore(req),
            _ => EffectResponse.Failure(requestId, StandardErrors.InvalidParameters),
        };
    }

    internal static string CodeString(PriroTiaHostCcEffectCode code)
    {
        // Unmapped codes return null, and the relay's log formatting and casino gate receive that
        // null.
        return code switch
        {
            PriroTiaHostCcEffectCode.AddDayTime => "add_day_time",
            PriroTiaHostCcEffectCode.RemoveDayTime => "remove_day_time",
            PriroTiaHostCcEffectCode.GrantAuxiliaryMoney => "grant_auxiliary_money",
            PriroTiaHostCcEffectCode.CasinoHouseCrush => "casino_house_crush",
            PriroTiaHostCcEffectCode.CasinoHotTable => "casino_hot_table",
            PriroTiaHostCcEffectCode.CasinoMaxBetSurge => "casino_maxbet_surge",
            PriroTiaHostCcEffectCode.CasinoOopsMaxBets => "casino_oops_max_bets",
            _ => null,
        };
    }

    internal static EffectResponse AddDayTimeCore(EffectRequest request)
    {
        GameManager gm = Extensions.NetworkSingleton<GameManager>.Instance;
        if (gm == null)
        {
            return EffectResponse.Failure(request.ID, StandardErrors.ExecutionFailed);
        }

        // +time = farther from day end: remainingSeconds increases.
        GameSettings gs = Resources.Load<GameSettings>("GameSettings");
        if (gs == null)
        {
            return EffectResponse.Failure(request.ID, StandardErrors.ExecutionFailed);
        }

        // The rule check uses the same 30 seconds that are then applied. Its description becomes
        // the failure message the relay forwards to the client.
        if (!GwyfDayTimerRules.CanAddRemainingSeconds(gs, gm, 30f))
        {
            return EffectResponse.Failure(request.ID,
                GwyfDayTimerRules.DescribeCannotAddTime(gs, gm, 30f));
        }

        // ServerAdjustTimer: remainingSeconds -= seconds (negative param increases remaining).
        gm.ServerAdjustTimer(-30f);
        GameStateManager.LogPriroTia(
            $"ServerAdjustTimer({-30f}) — ~30s more day time (host).");
        return EffectResponse.Success(request.ID);
    }

    internal static EffectResponse RemoveDayTimeCore(EffectRequest request)
    {
        GameManager gm = Extensions.NetworkSingleton<GameManager>.Instance;
        if (gm == null)
        {
            return EffectResponse.Failure(request.ID, StandardErrors.ExecutionFailed);
        }

        // -time = closer to day end: remainingSeconds decreases.
        GameSettings gs = Resources.Load<GameSettings>("GameSettings");
        if (gs == null)
        {
            return EffectResponse.Failure(request.ID, StandardErrors.ExecutionFailed);
        }

        // Same check-then-apply order as AddDayTimeCore, using the removal rules.
        if (!GwyfDayTimerRules.CanRemoveRemainingSeconds(gs, gm, 30f))
        {
            return EffectResponse.Failure(request.ID,
                GwyfDayTimerRules.DescribeCannotRemoveTime(gs, gm, 30f));
        }

        // By the sign rule noted in AddDayTimeCore, +30 takes 30 seconds off the remaining time.
        gm.ServerAdjustTimer(30f);
        GameStateManager.LogPriroTia(
            $"ServerAdjustTimer(+{30f}) — day ends sooner (host).");
        return EffectResponse.Success(request.ID);
    }

    internal static EffectResponse GrantAuxiliaryMoneyCore(EffectRequest request)
    {
        GameManager gm = Extensions.NetworkSingleton<GameManager>.Instance;
        if (gm == null)
        {
            return EffectResponse.Failure(request.ID, StandardErrors.ExecutionFailed);
        }

        // Nothing is checked beyond GameManager existing, so this reports success whenever a
        // GameManager is present.
        gm.ServerGetAuxiliaryMoney();
        GameStateManager.LogPriroTia("ServerGetAuxiliaryMoney (host).");
        return EffectResponse.Success(request.ID);
    }

    /// <returns>False if timed start rejected; <paramref name="conflict"/> whether code conflicted with another timed effect.</returns>
    internal static bool TryTimedStart(PriroTiaHostCcEffectCode code, uint requestId, float durationSeconds, out bool conflict)
    {
        conflict = false;
        // The conflict check runs before any session is registered, so a rejected start changes no
        // casino state.
        if (PriroTiaHostTimedRelaySessions.HasConflict(code))
        {
            conflict = true;
            return false;
        }

        switch (code)
        {
            case PriroTiaHostCcEffectCode.CasinoHouseCrush:
                PriroTiaHostTimedRelaySessions.RegisterHouseCrush(requestId, durationSeconds);
                return true;
            case PriroTiaHostCcEffectCode.CasinoHotTable:
                PriroTiaHostTimedRelaySessions.RegisterHotTable(requestId, durationSeconds);
                return true;
            case PriroTiaHostCcEffectCode.CasinoMaxBetSurge:
                PriroTiaHostTimedRelaySessions.RegisterMaxBetSurge(requestId, durationSeconds);
                return true;
            case PriroTiaHostCcEffectCode.CasinoOopsMaxBets:
                PriroTiaHostTimedRelaySessions.RegisterOopsMaxBets(requestId, durationSeconds);
                return true;
            default:
                // Instant or unknown codes are rejected with conflict left false, which the relay
                // reports as a plain failure.
                return false;
        }
    }

    internal static void TimedStop(uint requestId)
    {
        // Stop ignores ids with no session.
        PriroTiaHostTimedRelaySessions.Stop(requestId);
    }
}
