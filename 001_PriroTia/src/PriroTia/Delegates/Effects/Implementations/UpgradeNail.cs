/*
 * Raises the hero's nailUpgrades count by one per request, up to a cap of 4, and reports the new
 * level. Below the cap it increments the count, shows the level and returns Success. At the cap it
 * changes nothing and returns Failure.
 */
using PriroTia.Common;
using ConnectorLib.JSON;
using UnityEngine;

namespace PriroTia.Delegates.Effects.Implementations;

[Effect("upgrade_nail")]
public class UpgradeNail(PriroTiaMod mod, NetworkClient client) : Effect(mod, client)
{

    public override EffectResponse Start(EffectRequest request)
    {
        try
        {
            HeroController heroController = HeroController.instance;
            if (heroController == null)
            {
                return Retry(request.ID);
            }

            var playerData = heroController.playerData;
            if (playerData == null) return Retry(request.ID);

            // Upgrade nail (up to 4 levels)
            if (playerData.nailUpgrades < 4)
            {
                // The message and the log read the field after the increment, so going from 2
                // shows level 3.
                playerData.nailUpgrades++;

                ShowMsg(
                    request.viewer,
                    $"<color=#90EE90>{{viewer}}</color> <color=#32CD32>upgraded</color> <color=#FFFFFF>your nail to level</color> <color=#FFD93D>{playerData.nailUpgrades}</color>!",
                    ""
                );

                LogDebug($"Nail upgraded to level {playerData.nailUpgrades}!");
            }
            else
            {
                LogDebug("Nail is already at maximum level!");
                // This returns Failure, not Retry, because another attempt would land in this same
                // branch.
                return Failure(request.ID, "Nail is already at maximum level!");
            }

            return Success(request.ID);
        }
        catch (Exception ex)
        {
            PriroTiaMod.Instance.Logger.LogError($"UpgradeNail Error: {ex}");
            return Retry(request.ID);
        }
    }
}
