/*
 * Raises the all-symbols multiplier by 1 for "symbolmultup" with no upper check. It pairs with
 * SymbolMultDown, which only lowers the multiplier while it is 2 or more.
 */
using System;
using ConnectorLib.JSON;

namespace PriroTia.Delegates.Effects.Implementations;

[Effect("symbolmultup")]
public class SymbolMultUp : Effect
{
    public SymbolMultUp(PriroTiaMod mod, NetworkClient client) : base(mod, client)
    {
    }

    public override EffectResponse Start(EffectRequest request)
    {
        try
        {
            GameplayData.AllSymbolsMultiplierAdd(1);
            // "{viewer}" here is plain text, not string interpolation; request.viewer is passed
            // alongside it.
            PriroTiaMod.ShowMsg(request.viewer,
                "<color=#FF6B6B>{viewer}</color> <color=#FFFFFF>increased the symbol multiplier!</color>");
            return EffectResponse.Success(request.ID);
        }
        catch (Exception e)
        {
            PriroTiaMod.LogDebug($"effect error: {e}");
            return EffectResponse.Retry(request.ID);
        }
    }
}
