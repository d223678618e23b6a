/*
 * Equips a random common charm that has not been bought, leaving out the Stat category. The
 * candidates are filtered from PowerupScript.list_NotBought and one is picked with Unity's random
 * range. If the normal slots are full, a random equipped charm is first moved to the drawer. If
 * that move reports failure, the request is retried and nothing is equipped. RefreshPlacementAll
 * runs after Equip.
 */
using ConnectorLib.JSON;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using UnityEngine;

namespace PriroTia.Delegates.Effects.Implementations
{
    [Effect("givecommon")]
    public class GiveCommonCharm : Effect
    {
        public GiveCommonCharm(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request)
        {
            try
            {
                // Random common charm
                List<PowerupScript> commons = PowerupScript.list_NotBought
                    .Where(t => t.IsCommon() && t.category != PowerupCategory.Stat).ToList();
                var count = commons.Count();

                // An empty pool, for example when every common charm is already bought, means
                // there is nothing to give right now.
                if (count <= 0)
                {
                    return request.Retry();
                }

                // With int arguments, Random.Range excludes its upper bound, so the index runs
                // from 0 to count-1.
                var random = commons[UnityEngine.Random.Range(0, count)];

                var maxPowerups = GameplayData.MaxEquippablePowerupsGet();
                int equippedCommonCharms = PowerupScript.list_EquippedNormal.Count();
                // Example: with a maximum of 5 and 5 equipped, one of indices 0 to 4 is evicted
                // before the new charm goes in.
                if (equippedCommonCharms >= maxPowerups)
                {
                    var prevCharm = PowerupScript.list_EquippedNormal[UnityEngine.Random.Range(0, equippedCommonCharms)];
                    if(!PowerupScript.PutInDrawer_Quick(prevCharm.identifier))
                    {
                        return request.Retry();
                    }
                }

                PowerupScript.Equip(random.identifier);
                PowerupScript.RefreshPlacementAll();

                PriroTiaMod.ShowMsg(request.viewer, $"<color=#FF6B6B>{{viewer}}</color> <color=#FFFFFF>gave you a common charm!</color>");
                return request.Success();
            }
            catch (Exception ex)
            {
                PriroTiaMod.LogDebug($"effect error: {ex}");
                return request.Retry();
            }
        }
    }
}
