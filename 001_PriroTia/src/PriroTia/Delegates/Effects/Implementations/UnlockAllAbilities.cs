/*
 * Turns on every movement and combat ability flag on the current hero's player data in one pass,
 * then announces it. Nothing records the earlier values or undoes the change. Flags that are
 * already true are simply set again, so repeated requests still succeed.
 */
using PriroTia.Common;
using ConnectorLib.JSON;
using UnityEngine;

namespace PriroTia.Delegates.Effects.Implementations;

[Effect("unlock_all_abilities")]
public class UnlockAllAbilities(PriroTiaMod mod, NetworkClient client) : Effect(mod, client)
{

    public override EffectResponse Start(EffectRequest request)
    {
        try
        {
            HeroController heroController = HeroController.instance;
            // A missing hero or missing player data returns Retry before any flag changes, so this
            // path leaves nothing half-applied.
            if (heroController == null)
            {
                return Retry(request.ID);
            }

            var playerData = heroController.playerData;
            if (playerData == null) return Retry(request.ID);

            // Unlock all abilities
            playerData.hasDash = true;
            playerData.hasBrolly = true;
            playerData.hasWalljump = true;
            playerData.hasDoubleJump = true;
            playerData.hasSuperJump = true;
            playerData.hasHarpoonDash = true;
            playerData.hasChargeSlash = true;
            playerData.hasSilkSpecial = true;

            playerData.hasNeedleThrow = true;
            playerData.hasThreadSphere = true;
            playerData.hasParry = true;
            playerData.hasSilkCharge = true;
            playerData.hasSilkBomb = true;
            playerData.hasSilkBossNeedle = true;
            playerData.hasNeedolin = true;

            ShowMsg(
                request.viewer,
                $"<color=#90EE90>{{viewer}}</color> <color=#32CD32>unlocked</color> <color=#FFFFFF>all your</color> <color=#FFD93D>abilities</color>!",
                ""
            );

            LogDebug("All abilities unlocked!");
            return Success(request.ID);
        }
        catch (Exception ex)
        {
            // If an exception is thrown partway through, the effect returns Retry, but flags set
            // before the throw stay true.
            PriroTiaMod.Instance.Logger.LogError($"UnlockAllAbilities Error: {ex}");
            return Retry(request.ID);
        }
    }
}
