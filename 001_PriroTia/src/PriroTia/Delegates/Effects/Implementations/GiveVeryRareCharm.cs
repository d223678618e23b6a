/*
 * Equips a random very rare or legendary charm that has not been bought, leaving out the Stat
 * category. It follows the same steps as the other charm effects: filter, pick at random, move a
 * random charm to the drawer when the slots are full, then Equip and RefreshPlacementAll.
 */
using ConnectorLib.JSON;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using UnityEngine;

namespace PriroTia.Delegates.Effects.Implementations
{
    [Effect("giveveryrare")]
    public class GiveVeryRareCharm : Effect
    {
        public GiveVeryRareCharm(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request)
        {
            try
            {
                // Random very rare or legendary charm
                List<PowerupScript> rares = PowerupScript.list_NotBought
                    .Where(t => (t.IsVeryRare() || t.IsLegendary()) && t.category != PowerupCategory.Stat).ToList();
                var count = rares.Count();

                // With no very rare or legendary charm left unbought, nothing can be given now.
                if (count <= 0)
                {
                    return request.Retry();
                }

                // Both rarities share one list, so each candidate has the same chance whatever its
                // tier.
                var random = rares[UnityEngine.Random.Range(0, count)];

                var maxPowerups = GameplayData.MaxEquippablePowerupsGet();
                int equippedCommonCharms = PowerupScript.list_EquippedNormal.Count();
                // Example: a maximum of 4 with 4 equipped forces an eviction, while 3 equipped
                // does not.
                if (equippedCommonCharms >= maxPowerups)
                {
                    var prevCharm = PowerupScript.list_EquippedNormal[UnityEngine.Random.Range(0, equippedCommonCharms)];
                    PowerupScript.PutInDrawer_Quick(prevCharm.identifier);
                }

                PowerupScript.Equip(random.identifier);
                PowerupScript.RefreshPlacementAll();

                PriroTiaMod.ShowMsg(request.viewer, $"<color=#FF6B6B>{{viewer}}</color> <color=#FFFFFF>gave you a very rare charm!</color>");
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
