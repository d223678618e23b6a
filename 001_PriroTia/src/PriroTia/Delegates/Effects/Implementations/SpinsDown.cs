/*
 * Takes one spin from the player's remaining spins and announces the viewer. When 2 or fewer are
 * left, it retries instead, so this effect never lowers the count below 2.
 */
using ConnectorLib.JSON;
using System;

namespace PriroTia.Delegates.Effects.Implementations
{
    [Effect("spinsdown")]
    public class SpinsDown : Effect
    {
        public SpinsDown(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request)
        {
            try
            {
                int curSpin = GameplayData.SpinsLeftGet();
                // Example: 3 spins become 2, after which further requests are retried.
                if (curSpin <= 2)
                {
                    return request.Retry();
                }

                GameplayData.SpinsLeftAdd(-1);

                PriroTiaMod.ShowMsg(request.viewer, $"<color=#FF6B6B>{{viewer}}</color> <color=#FFFFFF>took an extra spin!</color>");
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
