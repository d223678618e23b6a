/*
 * Raises the game's 666 chance by 0.005, reading and writing _666Chance on GameplayData.Instance
 * through ReflectionEx. A chance of 0.5 or more is refused with a retry.
 */
using ConnectorLib.JSON;
using System;

namespace PriroTia.Delegates.Effects.Implementations
{
    [Effect("sixsixsixup")]
    public class SixSixSixUp : Effect
    {
        public SixSixSixUp(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request)
        {
            try
            {
                var curChance = ReflectionEx.GetProperty<float>(GameplayData.Instance, "_666Chance");
                // Example: 0.3 passes and becomes 0.305, while any value of 0.5 or more is
                // retried.
                if (curChance >= 0.5f)
                {
                    return request.Retry();
                }

                // The step is float arithmetic on the value just read, so many steps can build up
                // rounding error.
                ReflectionEx.SetProperty(GameplayData.Instance, "_666Chance", curChance + 0.005f);

                PriroTiaMod.ShowMsg(request.viewer, $"<color=#FF6B6B>{{viewer}}</color> <color=#FFFFFF>increased the 666 chance!</color>");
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
