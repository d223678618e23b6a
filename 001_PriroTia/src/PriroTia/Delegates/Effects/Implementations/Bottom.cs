using ConnectorLib.JSON;
using System;
using System.Reflection;
using UnityEngine;

namespace PriroTia.Delegates.Effects.Implementations
{
    /// <summary>
    /// Moves the player to the area whose sub-point reports the lowest height among the main
    /// progress points.
    /// </summary>
    [Effect("bottom")]
    public class Bottom : Effect
    {
        public Bottom(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        /// <summary>
        /// Every failure returns Retry rather than failing, so the request can be resent once the
        /// world is ready.
        /// </summary>
        public override EffectResponse Start(EffectRequest request)
        {
            try
            {
                var manager = World.instance.GetProgress();
                if (manager == null)
                {
                    PriroTiaMod.LogDebug("no progress manager");
                    return EffectResponse.Retry(request.ID);
                }

                // mainPoints is read through reflection by name; if the game renames it, the
                // exception is caught below and the request retries.
                var points = ReflectionEx.GetProperty<System.Collections.Generic.List<ProgressPoint>>(manager, "mainPoints");
                int ind = -1, sub = -1;
                float height = 0;
                for (int i = 0; i < points.Count; i++)
                {
                    var point = points[i];
                    if (point == null) continue;
                    for (int j = 0; j <= point.GetLastSubIndex(); j++)
                    {
                        var p = point.GetSub(j);
                        if (ind == -1 || p.GetHeight() < height)
                        {
                            height = p.GetHeight();
                            ind = i;
                            sub = j;
                        }
                    }
                }
                // ind stays -1 when every main point is null or has no sub-points, leaving nowhere
                // to send the player.
                if (ind == -1)
                {
                    return EffectResponse.Retry(request.ID);
                }
                var pint = points[ind].GetSub(sub);
                if (pint == null) return EffectResponse.Retry(request.ID);
                var egg = World.instance.GetEgg();
                if (egg == null) return EffectResponse.Retry(request.ID);
                // All null checks come before this, so a Retry never leaves a half-done move; the
                // order is progress, then biome swap, then Unstuck.
                manager.SetProgress(pint.GetProgress(), true);
                manager.SwapBiome();
                egg.Unstuck();
                PriroTiaMod.ShowMsg(request.viewer, "<color=#FF6B6B{op}>{viewer}</color> <color=#FFFFFF{op}> sent you to the bottom!</color>!");
                return EffectResponse.Success(request.ID);
            }
            catch (Exception ex)
            {
                PriroTiaMod.LogDebug($"Effect error: {ex}");
                return EffectResponse.Retry(request.ID);
            }
        }
    }
}
