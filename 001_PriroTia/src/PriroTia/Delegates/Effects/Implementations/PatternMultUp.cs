/*
 * Serves eleven codes that each raise one pattern's extra value by 0.5. Start splits request.code
 * on "_", maps the suffix to a PatternScript.Kind and calls Pattern_ValueExtra_Add with no upper
 * check. The suffix also appears in the message.
 */
using ConnectorLib.JSON;
using System;

namespace PriroTia.Delegates.Effects.Implementations
{
    [Effect(
        "patternmultup_hor",
        "patternmultup_horl",
        "patternmultup_horxl",
        "patternmultup_vert",
        "patternmultup_diag",
        "patternmultup_zig",
        "patternmultup_zag",
        "patternmultup_above",
        "patternmultup_below",
        "patternmultup_eye",
        "patternmultup_jackpot")]
    public class PatternMultUp : Effect
    {
        public PatternMultUp(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request)
        {
            try
            {
                var codeParts = request.code.Split("_");
                PatternScript.Kind kind = PatternScript.Kind.Error;

                // Example: "patternmultup_eye" gives codeParts[1] = "eye", which selects
                // AllCorners. The mapping must stay in step with the lowering effect's switch.
                switch (codeParts[1])
                {
                    case "hor": kind = PatternScript.Kind.Horizontal; break;
                    case "horl": kind = PatternScript.Kind.HorLarge; break;
                    case "horxl": kind = PatternScript.Kind.HorXL; break;
                    case "vert": kind = PatternScript.Kind.Vertical; break;
                    case "diag": kind = PatternScript.Kind.Diagonal; break;
                    case "above": kind = PatternScript.Kind.Above; break;
                    case "below": kind = PatternScript.Kind.Below; break;
                    case "zig": kind = PatternScript.Kind.Downward; break;
                    case "zag": kind = PatternScript.Kind.Upward; break;
                    case "eye": kind = PatternScript.Kind.AllCorners; break;
                    case "jackpot": kind = PatternScript.Kind.Jackpot; break;
                }

                // Example: an extra value of 1.0 becomes 1.5. Nothing limits repeated raises.
                GameplayData.Pattern_ValueExtra_Add(kind, 0.5);
                // The message uses the suffix as written, so "jackpot" or "horl" appears
                // literally.
                PriroTiaMod.ShowMsg(request.viewer, $"<color=#FF6B6B>{{viewer}}</color> <color=#FFFFFF>increased the value of " + codeParts[1] + "!</color>");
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
