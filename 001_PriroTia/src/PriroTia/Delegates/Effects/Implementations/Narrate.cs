using ConnectorLib.JSON;
using System;
using UnityEngine;

namespace PriroTia.Delegates.Effects.Implementations
{
    /// <summary>
    /// One-shot effect with one code per narrator line.
    /// </summary>
    [Effect(new string[] { "narrate_fall", "narrate_bigfall", "narrate_fail", "narrate_foul", "narrate_ball" })]
    public class Narrate : Effect
    {
        public Narrate(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request)
        {
            try
            {
                var narrator = World.instance.GetNarrator();
                if (narrator == null) return EffectResponse.Retry(request.ID);
                // IsPlaying is called through reflection; if a line is already playing, the
                // request retries instead of overlapping it.
                var playing = ReflectionEx.CallMethod<bool>(narrator, "IsPlaying");
                if (playing) return EffectResponse.Retry(request.ID);
                // The narrator is enabled and activated before any line is tried.
                narrator.EnableNarrator(true);
                narrator.SetActive(true);
                // ok is what a Try call reports (the foul and eight-ball lines report nothing and
                // count as played); a false result retries the request and shows no message.
                bool ok = false;
                switch (request.code)
                {
                    case "narrate_fall": ok = World.instance.GetEggCore().TryPlayProgressLossNarratorAction(); break;
                    case "narrate_bigfall": ok = World.instance.GetEggCore().TryPlayHugeProgressLossNarratorAction(); break;
                    case "narrate_fail": ok = World.instance.GetEggCore().TryPlayEggFailNarratorAction(); break;
                    case "narrate_foul": World.instance.PlayFoulNarrator(); ok = true; break;
                    case "narrate_ball": World.instance.PlayEightBallNarrator(); ok = true; break;
                }
                if (!ok) return EffectResponse.Retry(request.ID);
                PriroTiaMod.ShowMsg(request.viewer, "<color=#FF6B6B{op}>{viewer}</color> <color=#FFFFFF{op}> triggered the narrator!</color>!");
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
