using ConnectorLib.JSON;
using System;
using UnityEngine;

namespace PriroTia.Delegates.Effects.Implementations
{
    [Effect("repair")]
    public class Repair : Effect
    {
        public Repair(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request)
        {
            try
            {
                var egg = World.instance.GetEgg();
                if (egg == null) return EffectResponse.Retry(request.ID);
                // In yolk state, repair sets startRebuildProgress on the raw egg to 100 through
                // reflection; otherwise the egg's fragility is lowered.
                if (egg.coreData.yolkState)
                {
                    var rawegg = World.instance.GetRawEgg();
                    if (rawegg == null) return EffectResponse.Retry(request.ID);
                    ReflectionEx.SetProperty(rawegg, "startRebuildProgress", 100f);
                }
                else
                {
                    // At zero fragility there is nothing to repair, so the request retries.
                    if (egg.coreData.fragility <= 0f) return EffectResponse.Retry(request.ID);
                    // Lowered by 1 and clamped at 0: 2.5 becomes 1.5, and 0.4 becomes 0.
                    egg.coreData.fragility -= 1f;
                    if (egg.coreData.fragility <= 0f) egg.coreData.fragility = 0f;
                }

                PriroTiaMod.ShowMsg(request.viewer, "<color=#FF6B6B{op}>{viewer}</color> <color=#FFFFFF{op}> repaired the egg!</color>!");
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
