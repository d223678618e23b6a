/*
 * Grants a flat 100 coins through GameplayData.CoinsAdd and names the viewer on screen. Nothing is
 * checked beforehand, so only a thrown exception yields a retry.
 */
using ConnectorLib.JSON;
using System;
using System.Numerics;

namespace PriroTia.Delegates.Effects.Implementations
{
    [Effect("givecoins100")]
    public class GiveCoins100 : Effect
    {
        public GiveCoins100(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request)
        {
            try
            {
                // Example: 250 coins become 350.
                GameplayData.CoinsAdd(100);

                PriroTiaMod.ShowMsg(request.viewer, $"<color=#FF6B6B>{{viewer}}</color> <color=#FFFFFF>gave you 100 coins!</color>");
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
