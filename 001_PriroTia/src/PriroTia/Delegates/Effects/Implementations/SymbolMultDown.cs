/*
 * Lowers the multiplier that applies to all symbols by 1 when a viewer triggers "symbolmultdown".
 * It refuses with Retry unless the multiplier is at least 2.
 */
using System;
using ConnectorLib.JSON;

namespace PriroTia.Delegates.Effects.Implementations;

[Effect("symbolmultdown")]
public class SymbolMultDown : Effect
{
    public SymbolMultDown(PriroTiaMod mod, NetworkClient client) : base(mod, client)
    {
    }

    public override EffectResponse Start(EffectRequest request)
    {
        try
        {
            var current = GameplayData.AllSymbolsMultiplierGet();
            // This floor keeps the multiplier at 1 or more: 3 becomes 2, 2 becomes 1, and 1 is
            // refused.
            if (current < 2) return EffectResponse.Retry(request.ID);

            GameplayData.AllSymbolsMultiplierAdd(-1);
            PriroTiaMod.ShowMsg(request.viewer,
                "<color=#FF6B6B>{viewer}</color> <color=#FFFFFF>decreased the symbol multiplier!</color>");
            return EffectResponse.Success(request.ID);
        }
        catch (Exception e)
        {
            PriroTiaMod.LogDebug($"effect error: {e}");
            return EffectResponse.Retry(request.ID);
        }
    }
}
