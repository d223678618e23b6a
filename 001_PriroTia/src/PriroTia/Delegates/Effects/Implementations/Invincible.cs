using Mimic;
using Mimic.Actors;
using ConnectorLib.JSON;
using System.Reflection;

namespace PriroTia.Delegates.Effects.Implementations;

/// <summary>
/// This 5-second duration is repeated as 5000 ms in SetInvincible and as 5f in the notification;
/// keep all three in step.
/// </summary>
[Effect("invincible", duration: 5f)]
public class Invincible : Effect
{
    public Invincible(PriroTiaMod mod, NetworkClient client) : base(mod, client)
    {
    }

    public override EffectResponse Start(EffectRequest request)
    {
        // Check if local player exists and is alive
        ProtoActor localActor = GameHelpers.GetLocalPlayer();
        // Retry rather than Failure, so the request can be resent once a living local player
        // exists.
        if (localActor == null || localActor.dead)
        {
            return EffectResponse.Retry(request.ID);
        }

        // Only host can execute this effect
        if (!GameHelpers.IsHost())
        {
            return EffectResponse.Retry(request.ID);
        }

        try
        {
            VActor actor = GameHelpers.GetVActor(localActor) as VActor;
            if (actor == null)
            {
                Mod.Logger.Error("Invincible: VActor is null");
                return EffectResponse.Failure(request.ID);
            }

            // Call SetInvincible with duration in milliseconds (5000ms = 5 seconds)
            long durationMs = 5000;
            // The method is found by reflection, so a missing public instance SetInvincible
            // returns Failure instead of throwing.
            MethodInfo setInvincibleMethod = actor.GetType().GetMethod("SetInvincible", BindingFlags.Public | BindingFlags.Instance);
            if (setInvincibleMethod == null)
            {
                Mod.Logger.Error("Invincible: SetInvincible method not found");
                return EffectResponse.Failure(request.ID);
            }

            // The boxed long must suit the parameter type SetInvincible declares; a mismatch
            // throws and is reported as Failure by the catch below.
            setInvincibleMethod.Invoke(actor, new object[] { durationMs });
            Mod.Logger.Msg($"Invincible: Applied invincibility for 5 seconds");
            EffectUIManager.ShowEffectNotification("Invincible", 5f, Mod.Logger);

            return EffectResponse.Success(request.ID);
        }
        catch (System.Exception exception)
        {
            Mod.Logger.Error($"Invincible error: {exception}");
            return EffectResponse.Failure(request.ID);
        }
    }

    public override EffectResponse Stop(EffectRequest request)
    {
        // Invincibility will automatically expire after 5 seconds
        Mod.Logger.Msg("Invincible: Invincibility expired");
        // Stop does not end invincibility itself; it only clears the notification and reports
        // Finished.
        EffectUIManager.RemoveEffect("Invincible", Mod.Logger);
        return EffectResponse.Finished(request.ID);
    }
}
