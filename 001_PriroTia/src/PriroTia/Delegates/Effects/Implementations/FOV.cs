using Cinemachine;
using ConnectorLib.JSON;
using System;
using UnityEngine;

namespace PriroTia.Delegates.Effects.Implementations
{
    [Effect(new string[] { "fov_wide", "fov_narrow" }, 15f, new string[] { "fov_wide", "fov_narrow" })]
    public class FOV : Effect
    {
        // Static, so the field of view captured by Start is shared by both codes and is the value
        // Stop restores.
        public static float oldfov;
        public FOV(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request)
        {
            try
            {
                var _pov = ReflectionEx.GetProperty<CinemachinePOV>(World.instance, "pov");
                var pPOV = _pov.VirtualCamera as CinemachineVirtualCamera;
                // Start only records the base field of view; the change itself is written on every
                // Tick.
                oldfov = pPOV.m_Lens.FieldOfView;
                PriroTiaMod.ShowMsg(request.viewer, "<color=#FF6B6B{op}>{viewer}</color> <color=#FFFFFF{op}> adjusted the camera!</color>!");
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
                // While the game isn't ready, the effect is paused and the camera is left
                // untouched.
                if (!GameStateManager.IsReady())
                {
                    Pause(request);
                    return null;
                }
                var _pov = ReflectionEx.GetProperty<CinemachinePOV>(World.instance, "pov");
                var pPOV = _pov.VirtualCamera as CinemachineVirtualCamera;
                switch (request.code)
                {
                    // Scales from the saved value, not the current one, so repeated ticks don't
                    // compound. A base of 60 gives 120 wide or 24 narrow.
                    case "fov_wide": pPOV.m_Lens.FieldOfView = oldfov * 2; break;
                    case "fov_narrow": pPOV.m_Lens.FieldOfView = oldfov * 0.4f; break;
                }
                Resume(request);
            }
            catch (Exception ex)
            {
                PriroTiaMod.LogDebug($"Effect error: {ex}");
            }
            return null;
        }

        // Exceptions are swallowed so that Finished is always reported, even if the camera is
        // gone.
        public override EffectResponse Stop(EffectRequest request)
        {
            try
            {
                var _pov = ReflectionEx.GetProperty<CinemachinePOV>(World.instance, "pov");
                var pPOV = _pov.VirtualCamera as CinemachineVirtualCamera;
                pPOV.m_Lens.FieldOfView = oldfov;
            }
            catch (Exception) { }
            return EffectResponse.Finished(request.ID);
        }
    }
}
