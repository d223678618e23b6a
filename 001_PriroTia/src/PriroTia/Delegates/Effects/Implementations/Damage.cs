using ConnectorLib.JSON;
using System;
using UnityEngine;

namespace PriroTia.Delegates.Effects.Implementations
{
    [Effect("damage")]
    public class Damage : Effect
    {
        public Damage(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request)
        {
            try
            {
                var egg = World.instance.GetEgg();
                if (egg == null) return EffectResponse.Retry(request.ID);
                // Same guard as Break: damage only applies while yolkState is false, and anything
                // else retries.
                if (egg.coreData.yolkState) return EffectResponse.Retry(request.ID);
                // The crack origin sits 0.3 units above the egg's position, and PreCrack and
                // SemiCrack take the same 32 value.
                egg.PreCrack(World.instance.GetEgg().GetPosition() + Vector3.up * 0.3f, 32f);
                egg.SemiCrack(32f);
                PriroTiaMod.ShowMsg(request.viewer, "<color=#FF6B6B{op}>{viewer}</color> <color=#FFFFFF{op}> damaged the egg!</color>!");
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
