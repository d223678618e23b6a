/*
 * Flips the camera upside down by setting the shared invert flag, which CameraEffectState turns
 * into a 180-degree roll. Invert and drunk exclude each other: starting one clears the other's
 * flag. Stopping resets the camera only if the other is not active.
 */
using ConnectorLib.JSON;

namespace PriroTia.Delegates.Effects.Implementations;

[Effect("invertcam", 30f, "invertcam", "drunkcam")]
public class InvertCameraEffect : Effect
{
    public InvertCameraEffect(PriroTiaMod mod, NetworkClient client) : base(mod, client)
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
            // Without a camera, the request is retried with a reason instead of starting.
            return EffectResponse.Retry(request.ID, "Camera not found");
        }

        CameraEffectState.DrunkActive = false;
        CameraEffectState.InvertActive = true;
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
        CameraEffectState.InvertActive = false;
        if (!CameraEffectState.DrunkActive)
        {
            CameraEffectState.ResetVisuals(CameraHelper.Get());
        }
        return EffectResponse.Finished(request.ID);
    }
}
