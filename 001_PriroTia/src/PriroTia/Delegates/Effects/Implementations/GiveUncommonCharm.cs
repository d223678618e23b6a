/*
 * Equips a random uncommon charm that has not been bought, leaving out the Stat category. The
 * candidates are filtered from list_NotBought and one is picked with Unity's random range. If the
 * normal slots are full, a random equipped charm goes to the drawer first. Equip and
 * RefreshPlacementAll follow.
 */
using ConnectorLib.JSON;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using UnityEngine;

namespace PriroTia.Delegates.Effects.Implementations
{
    [Effect("giveuncommon")]
    public class GiveUncommonCharm : Effect
    {
        public GiveUncommonCharm(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request)
        {
            try
            {
                // Random uncommon charm
                List<PowerupScript> uncommons = PowerupScript.list_NotBought
                    .Where(t => t.IsUncommon() && t.category != PowerupCategory.Stat).ToList();
                var count = uncommons.Count();

                // An empty pool means no uncommon charm is left to give, so the request waits as a
                // retry.
                if (count <= 0)
                {
                    return request.Retry();
                }

                var random = uncommons[UnityEngine.Random.Range(0, count)];

                var maxPowerups = GameplayData.MaxEquippablePowerupsGet();
                // This counts all normal equipped charms, which is the value compared with the
                // game's maximum.
                int equippedCommonCharms = PowerupScript.list_EquippedNormal.Count();
                if (equippedCommonCharms >= maxPowerups)
                {
                    // The evicted charm is chosen uniformly from index 0 to
                    // equippedCommonCharms-1.
                    var prevCharm = PowerupScript.list_EquippedNormal[UnityEngine.Random.Range(0, equippedCommonCharms)];
                    PowerupScript.PutInDrawer_Quick(prevCharm.identifier);
                }

                PowerupScript.Equip(random.identifier);
                PowerupScript.RefreshPlacementAll();

                PriroTiaMod.ShowMsg(request.viewer, $"<color=#FF6B6B>{{viewer}}</color> <color=#FFFFFF>gave you an uncommon charm!</color>");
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
