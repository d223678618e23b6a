/*
 * Handles the seven chance-increase codes by mapping the name after the underscore to a
 * SymbolScript.Kind and adding 0.75 to that symbol's chance, then showing a message naming the
 * viewer. No upper limit is checked, so repeated requests keep raising the chance in steps of
 * 0.75: 0.25 becomes 1.0, then 1.75.
 */
using System;
using ConnectorLib.JSON;

namespace PriroTia.Delegates.Effects.Implementations;

[Effect("symbolchanceup_lemon", "symbolchanceup_cherry", "symbolchanceup_clover", "symbolchanceup_bell",
    "symbolchanceup_diamond", "symbolchanceup_coins", "symbolchanceup_seven")]
public class SymbolChanceUp : Effect
{
    public SymbolChanceUp(PriroTiaMod mod, NetworkClient client) : base(mod, client)
    {
    }

    public override EffectResponse Start(EffectRequest request)
    {
        try
        {
            // The second part of the code is the symbol name, for example "seven" from
            // "symbolchanceup_seven". Without an underscore, split[1] throws and the catch answers
            // Retry.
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

            GameplayData.Symbol_Chance_Add(symbol, 0.75f);
            PriroTiaMod.ShowMsg(request.viewer,
                "<color=#FF6B6B>{viewer}</color> <color=#FFFFFF>increased the chance of " + split[1] + "!</color>");
            return EffectResponse.Success(request.ID);
        }
        catch (Exception e)
        {
            PriroTiaMod.LogDebug($"effect error: {e}");
            return EffectResponse.Retry(request.ID);
        }
    }
}
