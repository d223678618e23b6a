/*
 * Lowers the hero's nail upgrade count by one as a one-shot effect. It asks for a retry while the
 * hero or its PlayerData is unavailable and fails when the count is already zero.
 */
using System;
using ConnectorLib.JSON;
using HutongGames.PlayMaker;
using UnityEngine;

namespace PriroTia.Delegates.Effects.Implementations;

[Effect("downgrade_nail")]
public class DowngradeNail(PriroTiaMod mod, NetworkClient client) : Effect(mod, client)
{
    public override EffectResponse Start(EffectRequest request)
    {
        try
        {
            var heroController = HeroController.instance;
            if (heroController == null)
                return EffectResponse.Retry(request.ID);

            var playerData = heroController.playerData;
            if (playerData == null)
                return EffectResponse.Retry(request.ID);

            // Only a positive count is decremented, so the level never drops below zero; for
            // example, 2 becomes 1, and the message shows 1, the value after the decrement.
            if (playerData.nailUpgrades > 0)
            {
                playerData.nailUpgrades--;
                PriroTiaMod.ShowMsg(request.viewer, $"<color=#FF6B6B>{{viewer}}</color> <color=#FF4500>downgraded</color> <color=#FFFFFF>your nail to level</color> <color=#FFD93D>{playerData.nailUpgrades}</color>!", "");
                PriroTiaMod.LogDebug($"Nail downgraded to level {playerData.nailUpgrades}!");
            }
            else
            {
                PriroTiaMod.LogDebug("Nail is already at minimum level!");
                return EffectResponse.Failure(request.ID, "Nail is already at minimum level!");
            }

            return EffectResponse.Success(request.ID);
        }
        catch (Exception ex)
        {
            PriroTiaMod.Instance.Logger.LogError($"DowngradeNail Error: {ex}");
            // Errors ask for a retry instead of failing outright.
            return EffectResponse.Retry(request.ID);
        }
    }
}
