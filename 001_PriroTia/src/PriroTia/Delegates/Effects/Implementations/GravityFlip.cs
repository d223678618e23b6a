using ConnectorLib.JSON;
using UnityEngine;

namespace PriroTia.Delegates.Effects.Implementations;

/// <summary>
/// The 10-second duration here must match the 10f passed to the notification, so change both
/// together.
/// </summary>
[Effect("gravityFlip", duration: 10f)]
public class GravityFlip : Effect
{
    /// <summary>
    /// Captured in Start and written back in Stop, so Stop depends on Start having run first.
    /// </summary>
    private Vector3 _originalGravity;

    public GravityFlip(PriroTiaMod mod, NetworkClient client) : base(mod, client)
    {
    }

    /// <summary>
    /// Start the Gravity Flip effect for 10 seconds
    /// </summary>
    public override EffectResponse Start(EffectRequest request)
    {
        try
        {
            // Store the original gravity
            _originalGravity = Physics.gravity;

            // Flip gravity upward
            Physics.gravity = new Vector3(_originalGravity.x, -_originalGravity.y, _originalGravity.z);

            Mod.Logger.Msg("GravityFlip: Flipped gravity (pulling upward) for 10 seconds");
            EffectUIManager.ShowEffectNotification("Gravity Flip", 10f, Mod.Logger);

            return EffectResponse.Success(request.ID);
        }
        catch (System.Exception exception)
        {
            Mod.Logger.Error($"GravityFlip error: {exception}");
            return EffectResponse.Failure(request.ID);
        }
    }

    /// <summary>
    /// Stop the Gravity Flip effect and restore normal gravity
    /// </summary>
    public override EffectResponse Stop(EffectRequest request)
    {
        try
        {
            Physics.gravity = _originalGravity;
            Mod.Logger.Msg("GravityFlip: Restored normal gravity");
            EffectUIManager.RemoveEffect("Gravity Flip", Mod.Logger);
        }
        catch (System.Exception exception)
        {
            Mod.Logger.Error($"GravityFlip Stop error: {exception}");
        }

        // Finished is returned even when restoring throws, so the service always sees the effect
        // end.
        return EffectResponse.Finished(request.ID);
    }
}
