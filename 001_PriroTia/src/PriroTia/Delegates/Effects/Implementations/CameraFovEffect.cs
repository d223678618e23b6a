/*
 * Widens or narrows the camera's field of view for a timed effect and restores defaultFov when it
 * stops.
 */
using ConnectorLib.JSON;
using UnityEngine;

namespace PriroTia.Delegates.Effects.Implementations;

[Effect(new[] { "widecam", "narrowcam" }, 30f, "widecam", "narrowcam")]
public class CameraFovEffect : Effect
{
    public CameraFovEffect(PriroTiaMod mod, NetworkClient client) : base(mod, client)
    {
    }

    public override EffectResponse Start(EffectRequest request)
    {
        if (HasConflict(request))
        {
            return EffectResponse.Retry(request.ID);
        }

        return EffectResponse.Success(request.ID);
    }

    public override EffectResponse? Tick(EffectRequest request)
    {
        var camera = CameraHelper.Get();
        if (camera?.cam == null)
        {
            return null;
        }

        var code = request.code;
        // widecam gives 1.5 times defaultFov and any other code 0.5 times, e.g. 90 becomes 135 or
        // 45; writing it every tick restores the value if anything else changed it.
        camera.cam.fieldOfView = code == "widecam" ? camera.defaultFov * 1.5f : camera.defaultFov * 0.5f;
        return null;
    }

    public override EffectResponse Stop(EffectRequest request)
    {
        var camera = CameraHelper.Get();
        if (camera?.cam != null)
        {
            camera.cam.fieldOfView = camera.defaultFov;
        }

        return EffectResponse.Finished(request.ID);
    }
}
