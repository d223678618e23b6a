/*
 * Pays off the whole debt. It reads GameplayData.DebtGet and passes that amount to DepositAdd,
 * then announces the viewer. The debt's size is not checked, so a zero debt still reports success.
 */
using ConnectorLib.JSON;
using System;
using System.Numerics;

namespace PriroTia.Delegates.Effects.Implementations
{
    [Effect("givedebt100")]
    public class GiveDebt100 : Effect
    {
        public GiveDebt100(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request)
        {
            try
            {
                BigInteger curDebt = GameplayData.DebtGet();

                // The full BigInteger debt is deposited as read, with no rounding step.
                GameplayData.DepositAdd(curDebt);

                PriroTiaMod.ShowMsg(request.viewer, $"<color=#FF6B6B>{{viewer}}</color> <color=#FFFFFF>paid all of your debt!</color>");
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
