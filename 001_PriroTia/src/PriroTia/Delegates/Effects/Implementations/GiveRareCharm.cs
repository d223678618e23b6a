/*
 * Equips a random rare or mildly rare charm that has not been bought, leaving out the Stat
 * category. If the normal slots are full, a random equipped charm is first sent to the drawer with
 * PutInDrawer_Quick. Then Equip and RefreshPlacementAll run, and the viewer is announced.
 */
using ConnectorLib.JSON;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using UnityEngine;

namespace PriroTia.Delegates.Effects.Implementations
{
    [Effect("giverare")]
    public class GiveRareCharm : Effect
    {
        public GiveRareCharm(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request)
        {
            try
            {
                // Random rare charm
                List<PowerupScript> rares = PowerupScript.list_NotBought
                    .Where(t => (t.IsRare() || t.IsMildlyRare()) && t.category != PowerupCategory.Stat).ToList();
                var count = rares.Count();

                // When every matching charm is already bought, the request is retried.
                if (count <= 0)
                {
                    return request.Retry();
                }

                // The index comes from Random.Range(0, count), which never returns count.
                var random = rares[UnityEngine.Random.Range(0, count)];

                var maxPowerups = GameplayData.MaxEquippablePowerupsGet();
                // This counts every charm in list_EquippedNormal, of any rarity.
                int equippedCommonCharms = PowerupScript.list_EquippedNormal.Count();
                if (equippedCommonCharms >= maxPowerups)
                {
                    // Example: a maximum of 6 with 6 equipped picks one index from 0 to 5 to move
                    // out.
                    var prevCharm = PowerupScript.list_EquippedNormal[UnityEngine.Random.Range(0, equippedCommonCharms)];
                    PowerupScript.PutInDrawer_Quick(prevCharm.identifier);
                }

                PowerupScript.Equip(random.identifier);
                PowerupScript.RefreshPlacementAll();

                PriroTiaMod.ShowMsg(request.viewer, $"<color=#FF6B6B>{{viewer}}</color> <color=#FFFFFF>gave you a rare charm!</color>");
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
