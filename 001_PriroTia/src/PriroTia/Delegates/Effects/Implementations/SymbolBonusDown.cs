/*
 * Handles the seven value-decrease codes by taking the symbol name after the underscore, mapping
 * it to a SymbolScript.Kind, and lowering that symbol's extra coin value by 5. It refuses with
 * Retry when the extra is below 5, so this effect alone never takes a value that started at zero
 * or above below zero. Any exception is logged and also answered with Retry.
 */
using System;
using ConnectorLib.JSON;

namespace PriroTia.Delegates.Effects.Implementations;

[Effect("symbolbonusdown_lemon", "symbolbonusdown_cherry", "symbolbonusdown_clover", "symbolbonusdown_bell",
    "symbolbonusdown_diamond", "symbolbonusdown_coins", "symbolbonusdown_seven")]
public class SymbolBonusDown : Effect
{
    public SymbolBonusDown(PriroTiaMod mod, NetworkClient client) : base(mod, client)
    {
    }

    public override EffectResponse Start(EffectRequest request)
    {
        try
        {
            // For "symbolbonusdown_bell" the split gives ["symbolbonusdown", "bell"]. A code
            // without an underscore makes split[1] throw, and the catch turns that into Retry.
            var split = request.code.Split("_");
            var symbol = SymbolScript.Kind.Undefined;
            switch (split[1])
            {
                case "lemon":
                    symbol = SymbolScript.Kind.Lemon;
                    break;
                case "cherry":
                    symbol = SymbolScript.Kind.Cherry;
                    break;
                case "clover":
                    symbol = SymbolScript.Kind.Clover;
                    break;
                case "bell":
                    symbol = SymbolScript.Kind.Bell;
                    break;
                case "diamond":
                    symbol = SymbolScript.Kind.Diamond;
                    break;
                case "coins":
                    symbol = SymbolScript.Kind.Coins;
                    break;
                case "seven":
                    symbol = SymbolScript.Kind.Seven;
                    break;
            }

            // Example: an extra of 7 passes and becomes 2, while an extra of 4 is refused and left
            // unchanged.
            var current = GameplayData.Symbol_CoinsValueExtra_Get(symbol);
            if (current < 5) return EffectResponse.Retry(request.ID);
            GameplayData.Symbol_CoinsValueExtra_Add(symbol, -5);
            PriroTiaMod.ShowMsg(request.viewer,
                "<color=#FF6B6B>{viewer}</color> <color=#FFFFFF>decreased the value of " + split[1] + "!</color>");
            return EffectResponse.Success(request.ID);
        }
        catch (Exception e)
        {
            PriroTiaMod.LogDebug($"effect error: {e}");
            return EffectResponse.Retry(request.ID);
        }
    }
}
