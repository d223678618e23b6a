/*
 * Raises the all-patterns multiplier by one, with no upper check, and announces the viewer on
 * screen. A retry comes back only if a call throws.
 */
using ConnectorLib.JSON;
using System;

namespace PriroTia.Delegates.Effects.Implementations
{
    [Effect("patternmultup")]
    public class AllPatternMultUp : Effect
    {
        public AllPatternMultUp(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request)
        {
            try
            {
                GameplayData.AllPatternsMultiplierAdd(1);

                // The doubled braces leave a literal {viewer} token in the text, and
                // request.viewer is passed to ShowMsg beside it.
                PriroTiaMod.ShowMsg(request.viewer, $"<color=#FF6B6B>{{viewer}}</color> <color=#FFFFFF>increased the pattern multiplier!</color>");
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
