/*
 * Moves one randomly chosen equipped normal charm into the drawer for "unequip", instead of
 * discarding it as TakeCharm does. The request gets Retry when no charms are equipped or when
 * PutInDrawer_Quick returns false. Placement is refreshed only after a successful move.
 */
using System;
using System.Linq;
using ConnectorLib.JSON;
using UnityEngine;

namespace PriroTia.Delegates.Effects.Implementations;

[Effect("unequip")]
public class UnequipCharm : Effect
{
    public UnequipCharm(PriroTiaMod mod, NetworkClient client) : base(mod, client)
    {
    }

    public override EffectResponse Start(EffectRequest request)
    {
        try
        {
            var max = GameplayData.MaxEquippablePowerupsGet();
            var current = PowerupScript.list_EquippedNormal.Count();
            if (current <= 0) return EffectResponse.Retry(request.ID);

            // The index is drawn from 0 to current - 1, since Unity's integer Random.Range
            // excludes the upper bound.
            var randomPowerup = PowerupScript.list_EquippedNormal[UnityEngine.Random.Range(0, current)];
            if (!PowerupScript.PutInDrawer_Quick(randomPowerup.identifier)) return EffectResponse.Retry(request.ID);
            PowerupScript.RefreshPlacementAll();

            PriroTiaMod.ShowMsg(request.viewer,
                "<color=#FF6B6B>{viewer}</color> <color=#FFFFFF>unequipped a charm!</color>");
            return EffectResponse.Success(request.ID);
        }
        catch (Exception e)
        {
            PriroTiaMod.LogDebug($"effect error: {e}");
            return EffectResponse.Retry(request.ID);
        }
    }
}
