/*
 * Triggers quickening once through HeroController.ActivateQuickening and credits the viewer. No
 * Tick or Stop is overridden, so this class does nothing after Start.
 */
using System;
using ConnectorLib.JSON;
using UnityEngine;
using PriroTia;

namespace PriroTia.Delegates.Effects.Implementations
{
    [Effect("quickening")]
    public class Quickening : Effect
    {
        private HeroController heroController;

        public Quickening(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request)
        {
            try
            {
                heroController = HeroController.instance;
                // With no hero, Retry asks for the request again later. Any exception is turned
                // into Retry the same way.
                if (heroController == null)
                {
                    return EffectResponse.Retry(request.ID);
                }

                heroController.ActivateQuickening();
                PriroTiaMod.ShowMsg(request.viewer,
                    "<color=#90EE90>{viewer}</color> <color=#FFFFFF>activated</color> <color=#FFD93D>quickening</color>!",
                    "");

                PriroTiaMod.LogDebug("Quickening effect enabled!");
                return EffectResponse.Success(request.ID);
            }
            catch (Exception ex)
            {
                PriroTiaMod.Instance.Logger.LogError($"Quickening Error: {ex}");
                return EffectResponse.Retry(request.ID);
            }
        }

    }
}
