/*
 * Lowers the game's 666 chance by 0.005. The value is read and written through ReflectionEx on the
 * _666Chance member of GameplayData.Instance. A chance of zero or less is refused with a retry.
 */
using ConnectorLib.JSON;
using System;

namespace PriroTia.Delegates.Effects.Implementations
{
    [Effect("sixsixsixdown")]
    public class SixSixSixDown : Effect
    {
        public SixSixSixDown(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request)
        {
            try
            {
                var curChance = ReflectionEx.GetProperty<float>(GameplayData.Instance, "_666Chance");
                // Example: a chance of 0.02 passes and is set to 0.015, while 0 is retried.
                if (curChance <= 0.0f)
                {
                    return request.Retry();
                }

                // The new value is computed from the value read just above, so the read and the
                // write must stay in this order.
                ReflectionEx.SetProperty(GameplayData.Instance, "_666Chance", curChance - 0.005f);

                PriroTiaMod.ShowMsg(request.viewer, $"<color=#FF6B6B>{{viewer}}</color> <color=#FFFFFF>decreased the 666 chance!</color>");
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
