/*
 * Gives the hero noclip for a timed effect by calling the game's toggle once at Start and once
 * more at Stop. ToggleNoClip flips the current state rather than setting it, so the two calls must
 * pair up. wasApplied and the cached hero make Stop toggle back only when Start actually toggled.
 */
using System;
using ConnectorLib.JSON;
using UnityEngine;
using PriroTia;

namespace PriroTia.Delegates.Effects.Implementations
{
    [Effect("noclip", 20, true)]
    public class NoClip : Effect
    {
        private HeroController heroController;
        private bool wasApplied = false;

        public NoClip(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request)
        {
            try
            {
                // Cached so Stop toggles the same hero that Start did.
                heroController = HeroController.instance;
                if (heroController == null)
                {
                    return EffectResponse.Retry(request.ID);
                }
                
                // This is a toggle, not a setter: if noclip were already on, this call would turn
                // it off.
                heroController.ToggleNoClip();
                wasApplied = true;

                PriroTiaMod.ShowMsg(request.viewer, 
                    "<color=#90EE90>{viewer}</color> <color=#FFFFFF>gave you</color> <color=#FFD93D>noclip</color>!", 
                    "");

                PriroTiaMod.LogDebug("NoClip effect enabled!");
                return EffectResponse.Success(request.ID);
            }
            catch (Exception ex)
            {
                PriroTiaMod.Instance.Logger.LogError($"NoClip Error: {ex}");
                return EffectResponse.Retry(request.ID);
            }
        }

        public override EffectResponse Stop(EffectRequest request)
        {
            try
            {
                // Skips the second toggle when Start never toggled, because toggling here would
                // then switch noclip on.
                if (heroController != null && wasApplied)
                {
                    heroController.ToggleNoClip();
                }

                PriroTiaMod.ShowMsg(request.viewer,
                    "<color=#FFD93D>Noclip</color> <color=#FFFFFF>was</color> <color=#FF4500>removed</color>!",
                    "");

                PriroTiaMod.LogDebug("NoClip effect disabled");
                return EffectResponse.Finished(request.ID);
            }
            catch (Exception ex)
            {
                PriroTiaMod.Instance.Logger.LogError($"NoClip Stop Error: {ex}");
                return EffectResponse.Finished(request.ID);
            }
        }
    }
}
