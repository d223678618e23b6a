/*
 * Keeps the host-side timed casino effects started through the relay, keyed by request id.
 * TryTimedStart calls HasConflict and then one Register method, which starts the matching
 * CasinoTimedOdds or CasinoOopsMaxBetsGate session and records its remaining time. Tick does
 * nothing unless the server is active; otherwise it counts sessions down, repeats the max-bet push
 * for the oops effect and ends expired sessions. Stop ends a session early, and EndSession undoes
 * what the matching Register method started, chosen by the session's code.
 */
using System.Collections.Generic;
using Mirror;

namespace PriroTia;

/// <summary>Server-side timers for relayed casino effects.</summary>
internal static class PriroTiaHostTimedRelaySessions
{
    private sealed class Session
    {
        public PriroTiaHostCcEffectCode Code;
        public uint RequestId;
        public float TimeLeft;
        /// <summary>
        /// Seconds since the last max-bet push; only the oops session uses it.
        /// </summary>
        public float OopsAccum;
    }

    /// <summary>
    /// Active sessions by request id; registering an id that is already present replaces its entry.
    /// </summary>
    private static readonly Dictionary<uint, Session> Sessions = new();

    internal static bool HasConflict(PriroTiaHostCcEffectCode code)
    {
        // With a hot table session active, a house crush start conflicts but a max-bet surge start
        // does not.
        foreach (Session x in Sessions.Values)
        {
            if (Conflicts(x.Code, code))
            {
                return true;
            }
        }

        // CasinoTimedOdds and the oops gate are consulted as well, so sessions held there but
        // absent from this dictionary also block a start.
        if (code is PriroTiaHostCcEffectCode.CasinoHouseCrush or PriroTiaHostCcEffectCode.CasinoHotTable
            && CasinoTimedOdds.HasAnyEstimatedSession())
        {
            return true;
        }

        if (code is PriroTiaHostCcEffectCode.CasinoMaxBetSurge or PriroTiaHostCcEffectCode.CasinoOopsMaxBets
            && (CasinoTimedOdds.HasAnyMaxBetSession() || CasinoOopsMaxBetsGate.IsActive()))
        {
            return true;
        }

        return false;
    }

    private static bool Conflicts(PriroTiaHostCcEffectCode a, PriroTiaHostCcEffectCode b)
    {
        // Two effects conflict when they are equal or in the same group: house crush and hot table
        // form one group, and max-bet surge and oops form the other.
        if (a == b)
        {
            return true;
        }

        if (a is PriroTiaHostCcEffectCode.CasinoHouseCrush or PriroTiaHostCcEffectCode.CasinoHotTable
            && b is PriroTiaHostCcEffectCode.CasinoHouseCrush or PriroTiaHostCcEffectCode.CasinoHotTable)
        {
            return true;
        }

        if (a is PriroTiaHostCcEffectCode.CasinoMaxBetSurge or PriroTiaHostCcEffectCode.CasinoOopsMaxBets
            && b is PriroTiaHostCcEffectCode.CasinoMaxBetSurge or PriroTiaHostCcEffectCode.CasinoOopsMaxBets)
        {
            return true;
        }

        return false;
    }

    internal static void RegisterHouseCrush(uint requestId, float duration)
    {
        // The odds session is keyed by request id so that EndSession can restore exactly this one.
        CasinoTimedOdds.BeginEstimatedUniformSession(requestId, 0.04f);
        GameStateManager.LogPriroTia(
            $"Casino: house crush (~{0.04f} est) {duration:F0}s (host relay).");
        AddSession(requestId, PriroTiaHostCcEffectCode.CasinoHouseCrush, duration);
    }

    internal static void RegisterHotTable(uint requestId, float duration)
    {
        CasinoTimedOdds.BeginEstimatedScaleSession(requestId, 2.15f, 3.25f);
        GameStateManager.LogPriroTia(
            $"Casino: hot table x{2.15f} (cap {3.25f}) {duration:F0}s (host relay).");
        AddSession(requestId, PriroTiaHostCcEffectCode.CasinoHotTable, duration);
    }

    internal static void RegisterMaxBetSurge(uint requestId, float duration)
    {
        CasinoTimedOdds.BeginMaxBetScaleSession(requestId, 2d, 4d);
        GameStateManager.LogPriroTia(
            $"Casino: max-bet surge x{2d} (cap {4d}) {duration:F0}s (host relay).");
        AddSession(requestId, PriroTiaHostCcEffectCode.CasinoMaxBetSurge, duration);
    }

    internal static void RegisterOopsMaxBets(uint requestId, float duration)
    {
        CasinoOopsMaxBetsGate.BeginSession();
        // Tables are pushed once at start, and Tick repeats the push while the session lasts.
        int n = CasinoBetMaxPusher.PushAllTablesToAffordableMax();
        GameStateManager.LogPriroTia($"Casino: oops max bets — pushed {n} table(s) on start (host relay).");
        // OopsAccum starts at the 0.4 threshold, so the first Tick pushes again at once; later
        // pushes follow each time 0.4 seconds have accumulated.
        Sessions[requestId] = new Session
        {
            Code = PriroTiaHostCcEffectCode.CasinoOopsMaxBets,
            RequestId = requestId,
            TimeLeft = duration,
            OopsAccum = 0.4f,
        };
    }

    private static void AddSession(uint requestId, PriroTiaHostCcEffectCode code, float duration)
    {
        Sessions[requestId] = new Session { Code = code, RequestId = requestId, TimeLeft = duration, OopsAccum = 0f };
    }

    internal static void Stop(uint requestId)
    {
        // Stopping an id with no session, such as one that already expired, does nothing.
        if (!Sessions.TryGetValue(requestId, out Session s))
        {
            return;
        }

        // The casino effect is undone before the entry is removed.
        EndSession(s);
        Sessions.Remove(requestId);
    }

    private static void EndSession(Session s)
    {
        switch (s.Code)
        {
            case PriroTiaHostCcEffectCode.CasinoHouseCrush:
                CasinoTimedOdds.RestoreEstimatedSession(s.RequestId);
                GameStateManager.LogPriroTia("Casino: house crush ended (host relay).");
                break;
            case PriroTiaHostCcEffectCode.CasinoHotTable:
                CasinoTimedOdds.RestoreEstimatedSession(s.RequestId);
                GameStateManager.LogPriroTia("Casino: hot table ended (host relay).");
                break;
            case PriroTiaHostCcEffectCode.CasinoMaxBetSurge:
                CasinoTimedOdds.RestoreMaxBetSession(s.RequestId);
                GameStateManager.LogPriroTia("Casino: max-bet surge ended (host relay).");
                break;
            case PriroTiaHostCcEffectCode.CasinoOopsMaxBets:
                CasinoOopsMaxBetsGate.EndSession();
                GameStateManager.LogPriroTia("Casino: oops max bets window ended (host relay).");
                break;
        }
    }

    internal static void Tick(float dt)
    {
        if (!NetworkServer.active || Sessions.Count == 0)
        {
            return;
        }

        // The list is created only when a session expires, so most ticks allocate nothing.
        List<uint> finished = null;
        foreach (KeyValuePair<uint, Session> kv in Sessions)
        {
            Session s = kv.Value;
            s.TimeLeft -= dt;
            if (s.Code == PriroTiaHostCcEffectCode.CasinoOopsMaxBets)
            {
                s.OopsAccum += dt;
                // With dt 0.25, the accumulator reads 0.25 and then 0.5, so the second tick pushes
                // and resets to 0, dropping the 0.1 overshoot.
                if (s.OopsAccum >= 0.4f)
                {
                    s.OopsAccum = 0f;
                    CasinoBetMaxPusher.PushAllTablesToAffordableMax();
                }
            }

            // A TimeLeft of 10 with dt 0.5 reaches 0 on the 20th tick and ends then.
            if (s.TimeLeft <= 0f)
            {
                (finished ??= new List<uint>()).Add(kv.Key);
            }
        }

        if (finished == null)
        {
            return;
        }

        // Removal waits until after the loop because changing a Dictionary while enumerating it
        // throws InvalidOperationException.
        foreach (uint id in finished)
        {
            if (Sessions.TryGetValue(id, out Session s))
            {
                EndSession(s);
                Sessions.Remove(id);
            }
        }
    }
}
