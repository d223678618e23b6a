using ConnectorLib.JSON;
using System;
using System.Reflection;
using UnityEngine;

namespace PriroTia.Delegates.Effects.Implementations
{
    /// <summary>
    /// Moves the player to the nearest area point below the height of the saved progress.
    /// </summary>
    [Effect("prev")]
    public class Prev : Effect
    {
        public Prev(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request)
        {
            try
            {
                var saveData = Persistent.instance.saveData;
                var progress = saveData.progress;
                var manager = World.instance.GetProgress();
                if (manager == null)
                {
                    PriroTiaMod.LogDebug("no progress manager");
                    return EffectResponse.Retry(request.ID);
                }
                
                var points = ReflectionEx.GetProperty<System.Collections.Generic.List<ProgressPoint>>(manager, "mainPoints");
                // height stays -1 if no point or sub-point matches the saved progress.
                float height = -1;
                foreach (var point in points)
                {
                    // A matching main point ends the search. A matching sub-point keeps scanning,
                    // so a later match overrides an earlier one.
                    if (point.GetProgress() == progress)
                    {
                        height = point.GetHeight();
                        break;
                    }
                    for (int j = 0; j <= point.GetLastSubIndex(); j++)
                    {
                        var p = point.GetSub(j);
                        if (p.GetProgress() == progress)
                        {
                            height = p.GetHeight();
                        }
                    }
                }
                int ind = -1, sub = -1;
                float nheight = 0;
                for (int i = 0; i < points.Count; i++)
                {
                    var point = points[i];
                    if (point == null) continue;
                    for (int j = 0; j <= point.GetLastSubIndex(); j++)
                    {
                        var p = point.GetSub(j);
                        // A candidate must lie below the current height and above the best found
                        // so far.
                        if (p.GetHeight() < height && (ind == -1 || p.GetHeight() > nheight))
                        {
                            nheight = p.GetHeight();
                            ind = i;
                            sub = j;
                        }
                    }
                }
                // No sub-point lies below the current height, so there is no earlier area and the
                // request retries.
                if (ind == -1)
                {
                    return EffectResponse.Retry(request.ID);
                }
                var pint = points[ind].GetSub(sub);
                if (pint == null) return EffectResponse.Retry(request.ID);
                var egg = World.instance.GetEgg();
                if (egg == null) return EffectResponse.Retry(request.ID);
                // All null checks come first, then progress, biome swap and Unstuck, in the same
                // order as the other area moves.
                manager.SetProgress(pint.GetProgress(), true);
                manager.SwapBiome();
                egg.Unstuck();
                PriroTiaMod.ShowMsg(request.viewer, "<color=#FF6B6B{op}>{viewer}</color> <color=#FFFFFF{op}> sent you to the last area!</color>!");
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
