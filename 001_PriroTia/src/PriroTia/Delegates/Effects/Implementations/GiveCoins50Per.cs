/*
 * Adds half of the current coin total, which is a +50% boost. When the player holds fewer than 100
 * coins, the request is refused with a retry.
 */
using ConnectorLib.JSON;
using System;
using System.Numerics;

namespace PriroTia.Delegates.Effects.Implementations
{
    [Effect("givecoins50per")]
    public class GiveCoins50Per : Effect
    {
        public GiveCoins50Per(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request)
        {
            try
            {
                var curCoins = GameplayData.CoinsGet();
                // Exactly 100 coins passes this check and adds 50.
                if (curCoins < 100)
                {
                    return request.Retry();
                }

                // Example: 200 coins add 100, giving 300. The bonus is read before the add, so it
                // is based on the total as it stood before.
                GameplayData.CoinsAdd(curCoins / 2);

                PriroTiaMod.ShowMsg(request.viewer, $"<color=#FF6B6B>{{viewer}}</color> <color=#FFFFFF>gave you +50% coins!</color>");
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
