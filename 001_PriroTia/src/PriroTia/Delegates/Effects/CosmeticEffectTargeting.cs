/*
 * Decides whether a customization component belongs to a networked player that host-side cosmetic
 * RPCs can target.
 */
using Mirror;
using UnityEngine;

namespace PriroTia.Delegates.Effects;

internal static class CosmeticEffectTargeting
{
    internal static bool CanApplyHostRpc(PlayerCustomization pc)
    {
        if (pc == null)
        {
            return false;
        }

        var id = pc.netIdentity;
        if (id == null)
        {
            return false;
        }

        var profile = pc.GetComponent<PlayerProfile>();
        if (profile != null && profile.steamId != 0UL)
        {
            return true;
        }

        // Without a nonzero steamId, a player counts only on an active server where its identity
        // has a client connection. On a plain client this returns false.
        return NetworkServer.active && id.connectionToClient != null;
    }
}
