/*
 * Adds one spin to the remaining count, but only while at least one spin is left. At 0 or fewer,
 * the request is retried.
 */
using ConnectorLib.JSON;
using System;

namespace PriroTia.Delegates.Effects.Implementations
{
    [Effect("spinsup")]
    public class SpinsUp : Effect
    {
        public SpinsUp(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request)
        {
            try
            {
                int curSpin = GameplayData.SpinsLeftGet();
                // Example: 0 spins is retried, and 1 spin becomes 2.
                if (curSpin <= 0)
                {
                    return request.Retry();
                }

                GameplayData.SpinsLeftAdd(1);

                PriroTiaMod.ShowMsg(request.viewer, $"<color=#FF6B6B>{{viewer}}</color> <color=#FFFFFF>gave an extra spin!</color>");
                return request.Success();
            }
            catch (Exception ex)
            {
                PriroTiaMod.LogDebug($"effect error: {ex}");
                return request.Retry();
            }
        }
    }
}
