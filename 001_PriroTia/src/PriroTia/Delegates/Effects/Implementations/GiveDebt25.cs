/*
 * Pays a quarter of the current debt by depositing DebtGet() / 4, then announces the viewer. No
 * check is made, so even a tiny debt reports success.
 */
using ConnectorLib.JSON;
using System;
using System.Numerics;

namespace PriroTia.Delegates.Effects.Implementations
{
    [Effect("givedebt25")]
    public class GiveDebt25 : Effect
    {
        public GiveDebt25(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request)
        {
            try
            {
                BigInteger curDebt = GameplayData.DebtGet();

                // BigInteger division truncates toward zero. Example: a debt of 1001 deposits 250,
                // and a debt under 4 deposits 0.
                GameplayData.DepositAdd(curDebt / 4);

                PriroTiaMod.ShowMsg(request.viewer, $"<color=#FF6B6B>{{viewer}}</color> <color=#FFFFFF>paid 25% of your debt!</color>");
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
