/*
 * Shakes the screen for a short timed effect by setting the camera's cameraShaking to a fixed 12
 * at start and on every tick, then calls StopShake when it ends.
 */
using ConnectorLib.JSON;

namespace PriroTia.Delegates.Effects.Implementations;

[Effect("screenshake", 4f, true)]
public class ScreenShakeEffect : Effect
{
    private const float ShakeIntensity = 12f;

    public ScreenShakeEffect(PriroTiaMod mod, NetworkClient client) : base(mod, client)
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
            // Retried, not failed, when no camera is found.
            return EffectResponse.Retry(request.ID);
        }

        ApplyShake(camera);
        return EffectResponse.Success(request.ID);
    }

    public override EffectResponse? Tick(EffectRequest request)
    {
        var camera = CameraHelper.Get();
        if (camera != null)
        {
            ApplyShake(camera);
        }

        return null;
    }

    public override EffectResponse Stop(EffectRequest request)
    {
        CameraHelper.Get()?.StopShake();
        return EffectResponse.Finished(request.ID);
    }

    private static void ApplyShake(CameraController camera)
    {
        // The value is assigned, not added, so repeated ticks hold the intensity at 12 instead of
        // stacking it.
        camera.cameraShaking = ShakeIntensity;
    }
}
