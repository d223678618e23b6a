using System;
using ConnectorLib.JSON;
using PriroTia.Common;
using PriroTia.Network;
using BepInEx.Logging;
using Mimic.Actors;
using UnityEngine;

namespace PriroTia.Delegates.Effects.Implementations
{
    /// <summary>
    /// Makes a player have no stamina (stamina always zero) for 30 seconds
    /// </summary>
    [Effect(new[] { "noStamina", "noStamina_.*" }, 30f, true)]
    public class NoStamina : Effect
    {
        // This is the same 4-per-second throttle as the infinite stamina effect, about 120 drains
        // over 30 s.
        private const float TickIntervalSeconds = 0.25f;
        private float _nextTickTime = 0f;
        private int _targetActorID = -1;

        public NoStamina(PriroTiaMod mod, NetworkClient client) 
            : base(mod, client)
        {
        }

        public override EffectResponse Start(EffectRequest request)
        {
            // This effect can be stacked (different target players)
            string? targetVoiceUID = GameHelpers.GetTargetVoiceUIDFromRequest(request);
            // Requests without a target voice UID are keyed to the local player's UID.
            string? uidForQueue = targetVoiceUID ?? GameHelpers.GetLocalVoiceUID();

            // Check if this specific target already has no stamina
            if (Mod.Scheduler.IsEffectActiveForTarget("noStamina", uidForQueue))
            {
                return EffectResponse.Retry(request.ID);
            }
            
            // Check for conflicting effect (infinite stamina) targeting same player
            if (Mod.Scheduler.IsEffectActiveForTarget("infiniteStamina", uidForQueue))
            {
                // Waits for the opposite stamina effect on this player to finish, retrying every
                // 500 ms, so fill and drain never overlap.
                return EffectResponse.Retry(request.ID, 500); // Try again in 500ms
            }

            // Check if we're the host
            if (!GameHelpers.IsHost())
            {
                // Try to send request to host
                return ClientHostCommunication.HandleClientHostRequest(
                    request,
                    request.code ?? "noStamina",
                    (req) => EffectExecutor.ExecuteNoStamina(req, Mod.Logger));
            }

            // Apply effect locally (host only)
            ProtoActor? targetPlayer = GameHelpers.GetTargetPlayer(request, out _, Mod.Logger);
            if (targetPlayer == null || targetPlayer.dead)
            {
                return EffectResponse.Failure(request.ID, "Target player not found.");
            }

            _targetActorID = targetPlayer.ActorID;
            // The first Tick after Start drains immediately.
            _nextTickTime = Time.unscaledTime;

            try
            {
                VActor? vActor = GameHelpers.GetVActor(targetPlayer) as VActor;
                if (vActor == null)
                {
                    Mod.Logger.Error("NoStamina: VActor is null");
                    return EffectResponse.Failure(request.ID);
                }

                StatController statController = vActor.StatControlUnit;
                if (statController == null)
                {
                    Mod.Logger.Error("NoStamina: StatController is null");
                    return EffectResponse.Failure(request.ID);
                }

                // Drain all current stamina
                long current = statController.GetCurrentStamina();
                // Nothing is consumed when stamina is zero or negative, so ConsumeStamina never
                // receives a non-positive amount.
                if (current > 0L)
                {
                    // The whole current value is consumed in one call. For example, 75 stamina
                    // consumes 75 and leaves 0.
                    statController.ConsumeStamina(current);
                }

                Mod.Logger.Msg($"NoStamina: Activated for 30 seconds (ActorID={_targetActorID})");

                // Show UI notification ONLY to the affected player
                var localPlayer = GameHelpers.GetLocalPlayer();
                if (localPlayer != null && localPlayer.ActorID == targetPlayer.ActorID)
                {
                    // This effect is for the local player (ActorID check works for host, no special "host" case)
                    EffectUIManager.ShowEffectNotification("No Stamina", 30f, Mod.Logger);
                }
                else
                {
                    // Target is another player - send network notification to that specific player
                    PriroTia.Network.PriroTiaNetworkHandler.SendEffectNotificationToPlayer(targetPlayer.ActorID, "No Stamina", 30f, false, Mod.Logger);
                }

                return EffectResponse.Success(request.ID);
            }
            catch (Exception ex)
            {
                Mod.Logger.Error($"NoStamina error: {ex}");
                return EffectResponse.Failure(request.ID);
            }
        }

        public override EffectResponse? Tick(EffectRequest request)
        {
            // Tick is polled far more often than this. Calls before _nextTickTime return null and
            // do nothing.
            if (Time.unscaledTime < _nextTickTime)
            {
                return null;
            }
            _nextTickTime = Time.unscaledTime + TickIntervalSeconds;

            // Only the host enforces zero stamina. Clients just keep the timer advancing.
            if (!GameHelpers.IsHost())
            {
                return null;
            }

            // Maintain stamina at zero for the target
            EffectExecutor.ExecuteNoStaminaTick(request, Mod.Logger);

            return null;
        }

        public override EffectResponse Stop(EffectRequest request)
        {
            try
            {
                // The host undoes the effect only if Start recorded a target on this instance.
                if (GameHelpers.IsHost() && _targetActorID >= 0)
                {
                    // Host: Remove locally and multicast removal
                    EffectExecutor.ExecuteNoStaminaRemove(request, Mod.Logger);
                }
                else if (!GameHelpers.IsHost() && request?.code != null)
                {
                    // Client: request host to remove
                    string removeCode = request.code.StartsWith("noStamina_")
                        ? "noStaminaRemove_" + request.code.Substring(10)
                        : "noStaminaRemove_" + request.code;
                    ClientHostCommunication.HandleClientHostRequest(Giant.CloneRequestWithCode(request, removeCode), removeCode, 
                        (req) => EffectExecutor.ExecuteNoStaminaRemove(req, Mod.Logger));
                }
            }
            catch (Exception ex)
            {
                Mod.Logger.Error($"NoStamina Stop error: {ex}");
            }

            // The target is cleared on every Stop, whether removal succeeded, threw, or was
            // skipped.
            _targetActorID = -1;
            return EffectResponse.Finished(request.ID);
        }
    }
}
