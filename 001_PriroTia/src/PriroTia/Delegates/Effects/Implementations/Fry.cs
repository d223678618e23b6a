using ConnectorLib.JSON;
using System;
using UnityEngine;

namespace PriroTia.Delegates.Effects.Implementations
{
    [Effect("fry")]
    public class Fry : Effect
    {
        public Fry(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request)
        {
            try
            {
                var egg = World.instance.GetEgg();
                if (egg == null) return EffectResponse.Retry(request.ID);
                // Frying needs the egg in yolk state; an intact egg makes the request retry.
                if (!egg.coreData.yolkState) return EffectResponse.Retry(request.ID);
                var rawegg = World.instance.GetRawEgg();
                if (rawegg == null) return EffectResponse.Retry(request.ID);
                // A raw egg whose fryProgress is already above zero is not fried again, and the
                // request retries.
                if (rawegg.fryProgress > 0f) return EffectResponse.Retry(request.ID);
                // fryProgress is set to 180 first, then Fry advances it by a 0.1 step.
                rawegg.fryProgress = 180f;
                rawegg.Fry(0.1f);
                PriroTiaMod.ShowMsg(request.viewer, "<color=#FF6B6B{op}>{viewer}</color> <color=#FFFFFF{op}> fried the egg!</color>!");
                return EffectResponse.Success(request.ID);
            }
            catch (Exception ex)
            {
                PriroTiaMod.LogDebug($"Effect error: {ex}");
                return EffectResponse.Retry(request.ID);
            }
        }
    }
}
