/*
 * Handles the seven value-increase codes by mapping the name after the underscore to a
 * SymbolScript.Kind and adding 5 to that symbol's extra coin value. It then shows a message with
 * the viewer's name. No upper bound is checked, so every request succeeds unless an exception is
 * thrown, in which case it is logged and answered with Retry.
 */
using System;
using ConnectorLib.JSON;

namespace PriroTia.Delegates.Effects.Implementations;

[Effect("symbolbonusup_lemon", "symbolbonusup_cherry", "symbolbonusup_clover", "symbolbonusup_bell",
    "symbolbonusup_diamond", "symbolbonusup_coins", "symbolbonusup_seven")]
public class SymbolBonusUp : Effect
{
    public SymbolBonusUp(PriroTiaMod mod, NetworkClient client) : base(mod, client)
    {
    }

    public override EffectResponse Start(EffectRequest request)
    {
        try
        {
            var split = request.code.Split("_");
            var symbol = SymbolScript.Kind.Undefined;
            // split[1] is the symbol name, for example "cherry" from "symbolbonusup_cherry". The
            // cases below match the codes in the attribute one to one.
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

            GameplayData.Symbol_CoinsValueExtra_Add(symbol, 5);
            // The message uses the raw name taken from the code, not the enum value.
            PriroTiaMod.ShowMsg(request.viewer,
                "<color=#FF6B6B>{viewer}</color> <color=#FFFFFF>increased the value of " + split[1] + "!</color>");
            return EffectResponse.Success(request.ID);
        }
        catch (Exception e)
        {
            PriroTiaMod.LogDebug($"effect error: {e}");
            return EffectResponse.Retry(request.ID);
        }
    }
}
