/*
 * Removes one randomly chosen equipped normal charm for "takecharm" by throwing it away, then
 * refreshes the placement of all charms. With no charms equipped the request is refused with
 * Retry, and any exception is logged and also answered with Retry.
 */
using System;
using System.Linq;
using ConnectorLib.JSON;
using UnityEngine;

namespace PriroTia.Delegates.Effects.Implementations;

[Effect("takecharm")]
public class TakeCharm : Effect
{
    public TakeCharm(PriroTiaMod mod, NetworkClient client) : base(mod, client)
    {
    }

    public override EffectResponse Start(EffectRequest request)
    {
        try
        {
            var max = GameplayData.MaxEquippablePowerupsGet();
            var current = PowerupScript.list_EquippedNormal.Count();
            if (current <= 0) return EffectResponse.Retry(request.ID);

            // Unity's integer Random.Range excludes its upper bound, so the index runs from 0 to
            // current - 1 and always falls inside the list.
            var randomPowerup = PowerupScript.list_EquippedNormal[UnityEngine.Random.Range(0, current)];
            PowerupScript.ThrowAway(randomPowerup.identifier, false);
            PowerupScript.RefreshPlacementAll();

            PriroTiaMod.ShowMsg(request.viewer,
                "<color=#FF6B6B>{viewer}</color> <color=#FFFFFF>took a charm!</color>");
            return EffectResponse.Success(request.ID);
        }
        catch (Exception e)
        {
            PriroTiaMod.LogDebug($"effect error: {e}");
            return EffectResponse.Retry(request.ID);
        }
    }
}
