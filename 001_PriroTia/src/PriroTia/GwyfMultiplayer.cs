/*
 * Exposes Mirror's server and client flags so patched code can pick the path that owns game state,
 * and routes money balance changes to the host through a network command.
 */
using HarmonyLib;
using Mirror;
using UnityEngine;

namespace PriroTia
{
    /// <summary>
    /// Helpers for making patches work when the streamer is <em>not</em> the host.
    /// Harmony prefixes on shared singletons (e.g. <see cref="MoneyManager"/>) still run on every
    /// client; in <see cref="GwyfMultiplayer.IsNetworkActive"/> authority code should branch on
    /// <see cref="GwyfMultiplayer.IsServer"/> vs <see cref="GwyfMultiplayer.IsClientConnected"/>.
    /// </summary>
    public static class GwyfMultiplayer
    {
        /// <summary>
        /// True if this process is a Mirror server, a connected client, or a listen-server host
        /// (host has both). Use with <see cref="IsServer"/> / <see cref="IsClientConnected"/> to
        /// pick which code path owns gameplay state for a given patch.
        /// </summary>
        public static bool IsNetworkActive => NetworkServer.active || Mirror.NetworkClient.active;

        /// <summary>True when this process runs the Mirror server.</summary>
        public static bool IsServer => NetworkServer.active;

        /// <summary>True for a connected Mirror client including the host on listen servers.</summary>
        public static bool IsClientConnected => Mirror.NetworkClient.isConnected;

        /// <summary>
        /// Relies on the implicit bool conversion of the returned object, so it reports false and
        /// yields null when no MoneyManager instance exists.
        /// </summary>
        public static bool TryGetMoneyManager(out MoneyManager money)
        {
            money = MoneyManager.Instance;
            return money;
        }

        /// <summary>
        /// Reads the balance as a long through the balance type's own ToLong conversion.
        /// </summary>
        public static long GetBalanceLong(this MoneyManager money) => money.balance.ToLong();

        /// <summary>
        /// Sends the balance change through a Mirror command so the host performs it.
        /// </summary>
        public static void RequestChangeBalance(this MoneyManager money, long amount, PlayerProfile changer = null, ChangeType changeType = default)
        {
            // The amount is sent as the BigNumber's mantissa and exponent pair rather than as a
            // long, and the host carries out the change.
            BigNumber bn = (BigNumber)amount;
            money.CmdTryChangeBalance(bn.Mantissa, bn.Exponent, changer, changeType);
        }
    }
}
