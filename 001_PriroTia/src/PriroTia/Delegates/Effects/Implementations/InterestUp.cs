/*
 * Raises the interest rate by passing 1 to InterestRateAdd, with no upper check. It announces the
 * viewer and retries only if a call throws.
 */
using ConnectorLib.JSON;
using System;

namespace PriroTia.Delegates.Effects.Implementations
{
    [Effect("interestup")]
    public class InterestUp : Effect
    {
        public InterestUp(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request)
        {
            try
            {
                // Unlike the lowering effect, this step runs whatever the current rate is.
                GameplayData.InterestRateAdd(1);

                PriroTiaMod.ShowMsg(request.viewer, $"<color=#FF6B6B>{{viewer}}</color> <color=#FFFFFF>increased the interest rate!</color>");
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
