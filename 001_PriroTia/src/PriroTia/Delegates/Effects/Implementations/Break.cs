using ConnectorLib.JSON;
using System;
using UnityEngine;

namespace PriroTia.Delegates.Effects.Implementations
{
    [Effect("break")]
    public class Break : Effect
    {
        public Break(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request)
        {
            try
            {
                var egg = World.instance.GetEgg();
                if (egg == null) return EffectResponse.Retry(request.ID);
                // The crack only applies while yolkState is false; otherwise the request retries
                // instead of succeeding.
                if (egg.coreData.yolkState) return EffectResponse.Retry(request.ID);
                // Cracks from the egg's highest point to its lowest, across its full height.
                egg.FullCrack(egg.GetHighestPoint(), egg.GetLowestPoint(), false);
                PriroTiaMod.ShowMsg(request.viewer, "<color=#FF6B6B{op}>{viewer}</color> <color=#FFFFFF{op}> broke the egg!</color>!");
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
