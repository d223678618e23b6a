using System;
using ConnectorLib.JSON;
using PriroTia.Harmony;
using PriroTia.Network;
using Mimic.Actors;
using UnityEngine;

namespace PriroTia.Delegates.Effects.Implementations
{
    /// <summary>
    /// The reversal is a static flag on ReverseControlsPatch. Start sets it and Stop clears it, so
    /// two overlapping runs share one flag and the first Stop restores controls for both.
    /// </summary>
    [EffectAttribute("reverseControls", 10f)]
    public class ReverseControls : Effect
    {
        public ReverseControls(PriroTiaMod mod, NetworkClient client) : base(mod, client)
        {
        }

        public override EffectResponse Start(EffectRequest request)
        {
            // CRITICAL: Validate player exists and is alive
            ProtoActor localPlayer = GameHelpers.GetLocalPlayer();
            if (localPlayer == null || localPlayer.dead)
            {
                return EffectResponse.Retry(request.ID);
            }

            // Only a failed log or notification can land in catch, and then the flag is already
            // set while Failure is reported.
            try
            {
                // Set flag to reverse controls
                ReverseControlsPatch.IsReversed = true;

                Mod.Logger.Msg("ReverseControls: Activated - controls reversed for 10 seconds");
                EffectUIManager.ShowEffectNotification("Reverse Controls", 10f, Mod.Logger);
                return EffectResponse.Success(request.ID);
            }
            catch (Exception ex)
            {
                Mod.Logger.Error($"ReverseControls error: {ex}");
                return EffectResponse.Failure(request.ID);
            }
        }

        public override EffectResponse Stop(EffectRequest request)
        {
            try
            {
                // Restore normal controls
                ReverseControlsPatch.IsReversed = false;

                Mod.Logger.Msg("ReverseControls: Deactivated - controls restored to normal");
                EffectUIManager.RemoveEffect("Reverse Controls", Mod.Logger);
            }
            catch (Exception ex)
            {
                Mod.Logger.Error($"ReverseControls Stop error: {ex}");
            }
            // Finished is returned even if clearing threw, so Stop always ends the effect.
            return EffectResponse.Finished(request.ID);
        }
    }
}
