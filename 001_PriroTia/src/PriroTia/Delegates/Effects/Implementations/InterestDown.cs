/*
 * Lowers the interest rate by passing -1 to InterestRateAdd and announces the viewer. A current
 * rate below 0.01 is refused with a retry.
 */
using ConnectorLib.JSON;
using System;

namespace PriroTia.Delegates.Effects.Implementations
{
    [Effect("interestdown")]
    public class InterestDown : Effect
    {
        public InterestDown(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request)
        {
            try
            {
                var curInterest = GameplayData.InterestRateGet();
                // Example: a rate of 0 or 0.005 is retried, and a rate of 0.01 or more goes ahead.
                if (curInterest < 0.01f)
                {
                    return request.Retry();
                }

                GameplayData.InterestRateAdd(-1);

                PriroTiaMod.ShowMsg(request.viewer, $"<color=#FF6B6B>{{viewer}}</color> <color=#FFFFFF>decreased the interest rate!</color>");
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
