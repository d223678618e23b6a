/*
 * Grants a flat 1000 coins through GameplayData.CoinsAdd and names the viewer on screen. Only a
 * thrown exception yields a retry.
 */
using ConnectorLib.JSON;
using System;
using System.Numerics;

namespace PriroTia.Delegates.Effects.Implementations
{
    [Effect("givecoins1000")]
    public class GiveCoins1000 : Effect
    {
        public GiveCoins1000(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request)
        {
            try
            {
                // Example: 40 coins become 1040.
                GameplayData.CoinsAdd(1000);

                PriroTiaMod.ShowMsg(request.viewer, $"<color=#FF6B6B>{{viewer}}</color> <color=#FFFFFF>gave you 1000 coins!</color>");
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
