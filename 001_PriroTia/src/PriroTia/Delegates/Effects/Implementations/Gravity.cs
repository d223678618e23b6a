using ConnectorLib.JSON;
using System;
using UnityEngine;

namespace PriroTia.Delegates.Effects.Implementations
{
    [Effect(new string[] { "grav_low", "grav_high", "grav_anti", "grav_zero" }, 15f, new string[] { "grav_low", "grav_high", "grav_anti", "grav_zero" })]
    public class Gravity : Effect
    {
        // Holds the vertical gravity from before the effect; all four codes share it, and Stop
        // restores it.
        public static float oldgrav = 0;
        public Gravity(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request)
        {
            try
            {
                // Only the y component is captured and changed; x and z are left as they are.
                oldgrav = Physics.gravity.y;
                PriroTiaMod.ShowMsg(request.viewer, "<color=#FF6B6B{op}>{viewer}</color> <color=#FFFFFF{op}> changed gravity!</color>!");
                return EffectResponse.Success(request.ID);
            }
            catch (Exception ex)
            {
                PriroTiaMod.LogDebug($"Effect error: {ex}");
                return EffectResponse.Retry(request.ID);
            }
        }

        public override EffectResponse Tick(EffectRequest request)
        {
            try
            {
                if (!GameStateManager.IsReady())
                {
                    Pause(request);
                    return null;
                }
                var g = Physics.gravity;
                switch (request.code)
                {
                    // Each tick derives from oldgrav, so nothing compounds. With a base of -9.81:
                    // low gives -2.45, high -19.62, anti 4.905 (upward) and zero 0.
                    case "grav_low": g.y = oldgrav * 0.25f; break;
                    case "grav_high": g.y = oldgrav * 2f; break;
                    case "grav_anti": g.y = oldgrav * -0.5f; break;
                    case "grav_zero": g.y = 0; break;
                }
                // Physics.gravity is a Vector3 struct property, so the edited copy must be
                // assigned back to take effect.
                Physics.gravity = g;
                Resume(request);
            }
            catch (Exception ex)
            {
                PriroTiaMod.LogDebug($"Effect error: {ex}");
            }
            return null;
        }

        // Errors are swallowed so Finished is always returned.
        public override EffectResponse Stop(EffectRequest request)
        {
            try
            {
                var g = Physics.gravity;
                g.y = oldgrav;
                Physics.gravity = g;
            }
            catch (Exception) { }
            return EffectResponse.Finished(request.ID);
        }
    }
}
