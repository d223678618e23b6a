namespace PriroTia
{
    /// <summary>
    /// После старта временного эффекта на хосте рассылает GlobalTimedHud-пакет клиентам
    /// (кроме локального соединения хоста).
    /// </summary>
    internal static class PriroTiaTimedCasinoHud
    {
        internal static void AfterHostLocalTimedStart(string code, uint requestId, float durationSeconds)
        {
            if (!Mirror.NetworkServer.active
                || !PriroTiaHostCcRelay.TryMapCode(code, out var mapped))
            {
                return;
            }

            Mirror.NetworkConnection exclude = Mirror.NetworkServer.localConnection;
            PriroTiaGlobalTimedHud.ServerBroadcast(requestId, mapped, durationSeconds, exclude);
        }
    }
}
