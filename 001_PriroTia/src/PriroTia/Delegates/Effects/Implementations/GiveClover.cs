/*
 * Adds one clover ticket with no precondition and shows the viewer's message. The request is
 * retried only when a game call throws.
 */
using ConnectorLib.JSON;
using System;

namespace PriroTia.Delegates.Effects.Implementations
{
    [Effect("giveclover")]
    public class GiveClover : Effect
    {
        public GiveClover(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request)
        {
            try
            {
                GameplayData.CloverTicketsAdd(1);

                PriroTiaMod.ShowMsg(request.viewer, $"<color=#FF6B6B>{{viewer}}</color> <color=#FFFFFF>gave you a clover ticket!</color>");
                return request.Success();
            }
            catch (Exception ex)
            {
                // The retry lets the request be attempted again rather than reported as failed.
                PriroTiaMod.LogDebug($"effect error: {ex}");
                return request.Retry();
            }
        }
    }
}
