/*
 * Installs every custom Mirror message writer and reader at the SubsystemRegistration load phase,
 * before scenes load.
 */
using UnityEngine;

namespace PriroTia
{
    internal static class PriroTiaNetworkBootstrap
    {
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void RegisterMirrorSerialization()
        {
            PriroTiaMirrorWriterBootstrap.ApplyAllCustomMessageWriters();
        }
    }
}
