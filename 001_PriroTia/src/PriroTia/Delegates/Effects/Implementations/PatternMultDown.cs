/*
 * One class serves eleven effect codes, each naming a pattern after the underscore. Start splits
 * request.code on "_", maps the second part to a PatternScript.Kind and takes 0.5 off that
 * pattern's extra value. When less than 0.5 remains, it retries instead. The same suffix appears
 * in the on-screen message.
 */
using ConnectorLib.JSON;
using System;

namespace PriroTia.Delegates.Effects.Implementations
{
    [Effect(
        "patternmultdown_hor",
        "patternmultdown_horl",
        "patternmultdown_horxl",
        "patternmultdown_vert",
        "patternmultdown_diag",
        "patternmultdown_zig",
        "patternmultdown_zag",
        "patternmultdown_above",
        "patternmultdown_below",
        "patternmultdown_eye",
        "patternmultdown_jackpot")]
    public class PatternMultDown : Effect
    {
        public PatternMultDown(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request)
        {
            try
            {
                var codeParts = request.code.Split("_");
                // Kind.Error remains only if the suffix matches no case. Every code listed in the
                // attribute has a case.
                PatternScript.Kind kind = PatternScript.Kind.Error;

                // Example: "patternmultdown_horxl" splits into "patternmultdown" and "horxl". A
                // code without an underscore would throw on this index and be retried through the
                // catch.
                switch (codeParts[1])
                {
                    case "hor": kind = PatternScript.Kind.Horizontal; break;
                    case "horl": kind= PatternScript.Kind.HorLarge; break;
                    case "horxl": kind = PatternScript.Kind.HorXL; break;
                    case "vert": kind = PatternScript.Kind.Vertical; break;
                    case "diag": kind = PatternScript.Kind.Diagonal; break;
                    case "above": kind = PatternScript.Kind.Above; break;
                    case "below": kind = PatternScript.Kind.Below; break;
                    // The suffixes zig, zag and eye map to Downward, Upward and AllCorners, so the
                    // code name and the Kind name differ here.
                    case "zig": kind = PatternScript.Kind.Downward; break;
                    case "zag": kind = PatternScript.Kind.Upward; break;
                    case "eye": kind = PatternScript.Kind.AllCorners; break;
                    case "jackpot": kind = PatternScript.Kind.Jackpot; break;
                }

                double curVal = GameplayData.Pattern_ValueExtra_Get(kind);
                // Example: an extra value of 0.5 passes and drops by 0.5, while 0.25 is retried.
                if (curVal < 0.5)
                {
                    return request.Retry();
                }

                GameplayData.Pattern_ValueExtra_Add(kind, -0.5);

                // The raw suffix is shown to viewers, for example "decreased the value of zig!".
                PriroTiaMod.ShowMsg(request.viewer, $"<color=#FF6B6B>{{viewer}}</color> <color=#FFFFFF>decreased the value of " + codeParts[1] + "!</color>");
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
