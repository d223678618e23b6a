/*
 * Counts open sessions. While at least one is open, every server-side bet change on a table is
 * followed by pushing that table back to its affordable maximum.
 */
using System.Threading;
using Mirror;

namespace PriroTia;

internal static class CasinoOopsMaxBetsGate
{
    private static int _sessions;
    private static bool _inServerSetBetPostfix;

    internal static void BeginSession() => _ = Interlocked.Increment(ref _sessions);

    internal static void EndSession()
    {
        int n = Interlocked.Decrement(ref _sessions);
        if (n < 0)
        {
            // An extra EndSession would leave the count negative, so it is reset to zero.
            _ = Interlocked.Exchange(ref _sessions, 0);
        }
    }

    private static bool IsSessionActive => Volatile.Read(ref _sessions) > 0;

    internal static bool IsActive() => IsSessionActive;

    internal static void AfterServerSetBet(GameBase gb)
    {
        if (!NetworkServer.active || !IsSessionActive || _inServerSetBetPostfix)
        {
            return;
        }

        // The push itself sets a bet, so this flag stops it from re-entering this method.
        _inServerSetBetPostfix = true;
        try
        {
            _ = CasinoBetMaxPusher.TryPushSingleTableToAffordableMax(gb, null);
        }
        finally
        {
            _inServerSetBetPostfix = false;
        }
    }
}
