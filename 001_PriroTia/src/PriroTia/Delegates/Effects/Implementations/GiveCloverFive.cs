/*
 * Follows the same flow as the single-ticket effect, but adds five clover tickets in one call.
 * Example: 3 tickets become 8.
 */
using ConnectorLib.JSON;
using System;

namespace PriroTia.Delegates.Effects.Implementations
{
    [Effect("giveclover5")]
    public class GiveCloverFive : Effect
    {
        public GiveCloverFive(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request)
        {
            try
            {
                GameplayData.CloverTicketsAdd(5);

                // The amount is written into the message text, so it must change together with the
                // argument above.
                PriroTiaMod.ShowMsg(request.viewer, $"<color=#FF6B6B>{{viewer}}</color> <color=#FFFFFF>gave you 5 clover tickets!</color>");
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
