using ConnectorLib.JSON;
using UnityEngine;

namespace PriroTia.Delegates.Effects.Implementations;

/// <summary>
/// The 15-second duration here must match the 15f passed to the notification.
/// </summary>
[Effect("lowGravity", duration: 15f)]
public class LowGravity : Effect
{
    /// <summary>
    /// Captured in Start and written back in Stop, so Stop depends on Start having run first.
    /// </summary>
    private Vector3 _originalGravity;

    public LowGravity(PriroTiaMod mod, NetworkClient client) : base(mod, client)
    {
    }

    /// <summary>
    /// Start the Low Gravity effect for 15 seconds
    /// </summary>
    public override EffectResponse Start(EffectRequest request)
    {
        try
        {
            // Store the original gravity
            _originalGravity = Physics.gravity;

            // The stored vector is scaled as a whole, so the direction of gravity is kept and only
            // its magnitude changes.
            Physics.gravity = _originalGravity * 0.25f;

            Mod.Logger.Msg("LowGravity: Reduced gravity to 25% for 15 seconds");
            EffectUIManager.ShowEffectNotification("Low Gravity", 15f, Mod.Logger);

            return EffectResponse.Success(request.ID);
        }
        catch (System.Exception exception)
        {
            Mod.Logger.Error($"LowGravity error: {exception}");
            return EffectResponse.Failure(request.ID);
        }
    }

    /// <summary>
    /// Stop the Low Gravity effect and restore normal gravity
    /// </summary>
    public override EffectResponse Stop(EffectRequest request)
    {
        try
        {
            Physics.gravity = _originalGravity;
            Mod.Logger.Msg("LowGravity: Restored normal gravity");
            EffectUIManager.RemoveEffect("Low Gravity", Mod.Logger);
        }
        catch (System.Exception exception)
        {
            Mod.Logger.Error($"LowGravity Stop error: {exception}");
        }

        // Finished is returned even when restoring throws, so the service always sees the effect
        // end.
        return EffectResponse.Finished(request.ID);
    }
}
