/*
 * Lowers the all-patterns multiplier by one for the requesting viewer and announces it on screen.
 * While the current value is below 2, the effect is refused with a retry instead, so it never
 * subtracts from a multiplier of 1.
 */
using ConnectorLib.JSON;
using System;

namespace PriroTia.Delegates.Effects.Implementations
{
    [Effect("patternmultdown")]
    public class AllPatternMultDown : Effect
    {
        public AllPatternMultDown(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request)
        {
            try
            {
                var curPatMult = GameplayData.AllPatternsMultiplierGet();
                // Example: a multiplier of 1 is retried later, and a multiplier of 2 passes and
                // becomes 1.
                if (curPatMult < 2)
                {
                    return request.Retry();
                }

                GameplayData.AllPatternsMultiplierAdd(-1);

                PriroTiaMod.ShowMsg(request.viewer, $"<color=#FF6B6B>{{viewer}}</color> <color=#FFFFFF>decreased the pattern multiplier!</color>");
                return request.Success();
            }
            catch (Exception ex)
            {
                // Any exception from the game calls is logged at debug level and answered with a
                // retry, not a failure.
                PriroTiaMod.LogDebug($"effect error: {ex}");
                return request.Retry();
            }
        }
    }
}
