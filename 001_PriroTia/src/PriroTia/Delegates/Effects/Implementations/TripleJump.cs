/*
 * Gives the player unlimited mid-air jumps while the effect runs and puts the earlier setting back
 * when it ends. Start stores the hero and its previous infiniteAirJump value in fields, and Stop
 * reads those same fields, so Stop must follow a Start on the same instance.
 */
using PriroTia.Common;
using ConnectorLib.JSON;
using UnityEngine;

namespace PriroTia.Delegates.Effects.Implementations;

[Effect("triplejump", 30f, true)]
public class TripleJump(PriroTiaMod mod, NetworkClient client) : Effect(mod, client)
{
    private HeroController? heroController;
    private bool originalInfiniteAirJump;

    public override EffectResponse Start(EffectRequest request)
    {
        try
        {
            heroController = HeroController.instance;
            // This returns Retry, not Failure, while no hero exists. The field is left null, so a
            // later Stop skips the restore.
            if (heroController == null)
            {
                return Retry(request.ID);
            }

            var playerData = heroController.playerData;
            if (playerData == null) return Retry(request.ID);

            // Store original state
            originalInfiniteAirJump = playerData.infiniteAirJump;

            // Enable infinite air jump (triple jump functionality)
            playerData.infiniteAirJump = true;

            // The doubled braces produce a literal {viewer} in the text instead of interpolating a
            // variable.
            ShowMsg(
                request.viewer,
                $"<color=#90EE90>{{viewer}}</color> <color=#FFFFFF>gave you</color> <color=#FFD93D>triple jump</color>!",
                ""
            );

            LogDebug($"Triple Jump Enabled!");
            return Success(request.ID);
        }
        catch (Exception ex)
        {
            PriroTiaMod.Instance.Logger.LogError($"TripleJump Error: {ex}");
            return Retry(request.ID);
        }
    }

    public override EffectResponse Stop(EffectRequest request)
    {
        try
        {
            // The flag is restored only when the hero and its player data can be reached. The
            // removal message still shows either way.
            if (heroController?.playerData != null)
            {
                // Restore original state
                heroController.playerData.infiniteAirJump = originalInfiniteAirJump;
            }

            ShowMsg(
                request.viewer,
                $"<color=#FFD93D>Triple jump</color> <color=#FFFFFF>was</color> <color=#FF4500>removed</color>!",
                ""
            );

            LogDebug($"Triple Jump Ended");
            return Finished(request.ID);
        }
        catch (Exception ex)
        {
            PriroTiaMod.Instance.Logger.LogError($"TripleJump Stop Error: {ex}");
            // Stop reports Finished on every path, including when it throws.
            return Finished(request.ID);
        }
    }
}
