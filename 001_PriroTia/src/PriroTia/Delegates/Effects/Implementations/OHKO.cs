using ConnectorLib.JSON;
using KMod;
using Newtonsoft.Json;
using STRINGS;
using System;
using UnityEngine;
using static STRINGS.DUPLICANTS.STATUSITEMS;
using static STRINGS.DUPLICANTS;
using static STRINGS.MISC.TAGS;

namespace PriroTia.Delegates.Effects.Implementations
{
    /// <summary>
    /// Lasts 15 seconds and shares the "invul" and "ohko" groups, so it cannot overlap effects in
    /// those groups.
    /// </summary>
    [EffectAttribute(new[] { "ohko" }, duration: 15, groups: new string[] { "invul", "ohko" })]
    public class OHKO : Effect
    {
        public OHKO(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        // Never read or written in this class.
        public static float oldhealth;

        public override EffectResponse Start(EffectRequest request)
        {
            try
            {
                return EffectResponse.Success(request.ID);
            }
            catch (Exception e)
            {
                PriroTiaMod.LogDebug($"Effect error: {e}");
                return EffectResponse.Retry(request.ID);
            }
        }

        public override EffectResponse Tick(EffectRequest request)
        {
            try
            {
                // Pauses the timed effect while the game is not ready, for example in menus, and
                // resumes it once it is.
                if (!GameStateManager.IsReady())
                {
                    Pause(request);
                }

                else
                {
                    Resume(request);
                }
            }
            catch (Exception e) { 
                PriroTiaMod.LogDebug($"Effect error: {e}");
            }

            // Returning null from Tick sends no status update on each tick.
            return null;
        }

        public override EffectResponse Stop(EffectRequest request)
        {
            try { }
            catch (Exception ) { }
            return EffectResponse.Finished(request.ID);
        }
    }
}
