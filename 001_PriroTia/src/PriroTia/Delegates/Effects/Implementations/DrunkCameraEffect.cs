/*
 * Sways the camera by setting the shared drunk flag, which CameraEffectState turns into timed
 * roll, pitch and yaw. Starting clears the invert flag and restarts the sway timer at zero; each
 * tick reapplies the state and refreshes the camera.
 */
using ConnectorLib.JSON;

namespace PriroTia.Delegates.Effects.Implementations;

[Effect("drunkcam", 30f, "invertcam", "drunkcam")]
public class DrunkCameraEffect : Effect
{
    public DrunkCameraEffect(PriroTiaMod mod, NetworkClient client) : base(mod, client)
    {
    }

    public override EffectResponse Start(EffectRequest request)
    {
        if (HasConflict(request))
        {
            return EffectResponse.Retry(request.ID);
        }

        var camera = CameraHelper.Get();
        if (camera == null)
        {
            return EffectResponse.Retry(request.ID, "Camera not found");
        }

        CameraEffectState.InvertActive = false;
        CameraEffectState.DrunkActive = true;
        CameraEffectState.DrunkTime = 0f;
        CameraEffectState.ApplyAndRefresh(camera);
        return EffectResponse.Success(request.ID);
    }

    public override EffectResponse? Tick(EffectRequest request)
    {
        CameraEffectState.ApplyAndRefresh(CameraHelper.Get());
        return null;
    }

    public override EffectResponse Stop(EffectRequest request)
    {
        CameraEffectState.DrunkActive = false;
        CameraEffectState.DrunkTime = 0f;
        // Visuals are reset only when invert is off, so stopping drunk does not undo an invert
        // that is running.
        if (!CameraEffectState.InvertActive)
        {
            CameraEffectState.ResetVisuals(CameraHelper.Get());
        }
        return EffectResponse.Finished(request.ID);
    }
}
