using Mirror;

namespace PriroTia
{
    /// <summary>
    /// Явный вызов установки writers/readers до первого <c>NetworkClient.Send</c>.
    /// Не зависит от <c>[RuntimeInitializeOnLoadMethod]</c> (отдельно от <see cref="PriroTiaNetworkBootstrap"/>).
    /// </summary>
    internal static class PriroTiaMirrorWriterBootstrap
    {
        internal static void ApplyAllCustomMessageWriters()
        {
            PriroTiaHostCcRelay.InstallSerialization();
            PriroTiaItemNetwork.InstallSerialization();
            PriroTiaStreamerEffectNetwork.InstallSerialization();
            PriroTiaGlobalHudMirrorNetwork.InstallSerialization();
        }
    }
}
