/*
 * Handles the seven chance-decrease codes by mapping the name after the underscore to a
 * SymbolScript.Kind and lowering that symbol's chance by 0.75. The current chance is read first,
 * and the request is refused when it is below 0.75, so a chance that started at zero or above is
 * never pushed negative. Errors are logged and answered with Retry.
 */
using System;
using ConnectorLib.JSON;

namespace PriroTia.Delegates.Effects.Implementations;

[Effect("symbolchancedown_lemon", "symbolchancedown_cherry", "symbolchancedown_clover", "symbolchancedown_bell",
    "symbolchancedown_diamond", "symbolchancedown_coins", "symbolchancedown_seven")]
public class SymbolChanceDown : Effect
{
    public SymbolChanceDown(PriroTiaMod mod, NetworkClient client) : base(mod, client)
    {
    }

    public override EffectResponse Start(EffectRequest request)
    {
        try
        {
            var split = request.code.Split("_");
            // Undefined is only the starting value; each of the seven attribute codes selects its
            // own kind below.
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

            // Example: a chance of 1.0 passes and becomes 0.25, while a chance of 0.5 is refused.
            var current = GameplayData.Symbol_Chance_Get(symbol);
            if (current < 0.75f) return EffectResponse.Retry(request.id);
            GameplayData.Symbol_Chance_Add(symbol, -0.75f);
            PriroTiaMod.ShowMsg(request.viewer,
                "<color=#FF6B6B>{viewer}</color> <color=#FFFFFF>decreased the chance of " + split[1] + "!</color>");
            return EffectResponse.Success(request.ID);
        }
        catch (Exception e)
        {
            PriroTiaMod.LogDebug($"effect error: {e}");
            return EffectResponse.Retry(request.ID);
        }
    }
}
