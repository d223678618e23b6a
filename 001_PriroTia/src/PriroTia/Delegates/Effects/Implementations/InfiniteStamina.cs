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
    /// Makes a player have infinite stamina (stamina stays full) for 30 seconds
    /// </summary>
    [Effect(new[] { "infiniteStamina", "infiniteStamina_.*" }, 30f, true)]
    public class InfiniteStamina : Effect
    {
        // 0.25 s gives at most 4 top-ups per second, about 120 over the 30-second effect.
        private const float TickIntervalSeconds = 0.25f;
        private float _nextTickTime = 0f;
        private int _targetActorID = -1;

        public InfiniteStamina(PriroTiaMod mod, NetworkClient client) 
            : base(mod, client)
        {
        }

        public override EffectResponse Start(EffectRequest request)
        {
            // This effect can be stacked (different target players)
            string? targetVoiceUID = GameHelpers.GetTargetVoiceUIDFromRequest(request);
            // With no target voice UID, the check falls back to the local player's UID, matching
            // how the other stamina effect keys its check.
            string? uidForQueue = targetVoiceUID ?? GameHelpers.GetLocalVoiceUID();

            // Check if this specific target already has infinite stamina
            if (Mod.Scheduler.IsEffectActiveForTarget("infiniteStamina", uidForQueue))
            {
                return EffectResponse.Retry(request.ID);
            }
            
            // Check for conflicting effect (no stamina) targeting same player
            if (Mod.Scheduler.IsEffectActiveForTarget("noStamina", uidForQueue))
            {
                // The opposite stamina effect on the same player has to end first. Otherwise the
                // two ticks would fight each other, one filling and the other draining.
                return EffectResponse.Retry(request.ID, 500); // Try again in 500ms
            }

            // Check if we're the host
            if (!GameHelpers.IsHost())
            {
                // Try to send request to host
                return ClientHostCommunication.HandleClientHostRequest(
                    request,
                    request.code ?? "infiniteStamina",
                    (req) => EffectExecutor.ExecuteInfiniteStamina(req, Mod.Logger));
            }

            // Apply effect locally (host only)
            ProtoActor? targetPlayer = GameHelpers.GetTargetPlayer(request, out _, Mod.Logger);
            if (targetPlayer == null || targetPlayer.dead)
            {
                return EffectResponse.Failure(request.ID, "Target player not found.");
            }

            _targetActorID = targetPlayer.ActorID;
            // Setting the next tick time to now makes the first Tick after Start run immediately
            // instead of 0.25 s later.
            _nextTickTime = Time.unscaledTime;

            try
            {
                VActor? vActor = GameHelpers.GetVActor(targetPlayer) as VActor;
                if (vActor == null)
                {
                    Mod.Logger.Error("InfiniteStamina: VActor is null");
                    return EffectResponse.Failure(request.ID);
                }

                StatController statController = vActor.StatControlUnit;
                if (statController == null)
                {
                    Mod.Logger.Error("InfiniteStamina: StatController is null");
                    return EffectResponse.Failure(request.ID);
                }

                // Fill stamina up to its maximum
                long maxStamina = statController.GetSpecificStatValue(StatType.STAMINA);
                long currentStamina = statController.GetCurrentStamina();
                // checked throws OverflowException on long overflow. The catch below reports that
                // as Failure. Example: max 100 and current 40 gives missing 60.
                long missing = checked(maxStamina - currentStamina);
                // Nothing is recovered when stamina is already at or above the maximum, so
                // RecoverStamina never gets a zero or negative amount.
                if (missing > 0L)
                {
                    statController.RecoverStamina(missing);
                }

                Mod.Logger.Msg($"InfiniteStamina: Activated for 30 seconds (ActorID={_targetActorID})");

                // Show UI notification ONLY to the affected player
                var localPlayer = GameHelpers.GetLocalPlayer();
                if (localPlayer != null && localPlayer.ActorID == targetPlayer.ActorID)
                {
                    // This effect is for the local player (ActorID check works for host, no special "host" case)
                    EffectUIManager.ShowEffectNotification("Infinite Stamina", 30f, Mod.Logger);
                }
                else
                {
                    // Target is another player - send network notification to that specific player
                    PriroTia.Network.PriroTiaNetworkHandler.SendEffectNotificationToPlayer(targetPlayer.ActorID, "Infinite Stamina", 30f, false, Mod.Logger);
                }

                return EffectResponse.Success(request.ID);
            }
            catch (Exception ex)
            {
                Mod.Logger.Error($"InfiniteStamina error: {ex}");
                return EffectResponse.Failure(request.ID);
            }
        }

        public override EffectResponse? Tick(EffectRequest request)
        {
            // Time.unscaledTime is used so the interval keeps running when Time.timeScale is
            // changed.
            if (Time.unscaledTime < _nextTickTime)
            {
                return null;
            }
            // The next tick is scheduled before the host check, so clients are also throttled and
            // return early.
            _nextTickTime = Time.unscaledTime + TickIntervalSeconds;

            if (!GameHelpers.IsHost())
            {
                return null;
            }

            // Maintain stamina at max for the target
            EffectExecutor.ExecuteInfiniteStaminaTick(request, Mod.Logger);

            return null;
        }

        public override EffectResponse Stop(EffectRequest request)
        {
            try
            {
                // The host only removes the effect if this instance applied it. A host whose Start
                // failed has nothing to undo.
                if (GameHelpers.IsHost() && _targetActorID >= 0)
                {
                    // Host: Remove locally and multicast removal
                    EffectExecutor.ExecuteInfiniteStaminaRemove(request, Mod.Logger);
                }
                else if (!GameHelpers.IsHost() && request?.code != null)
                {
                    // Client: request host to remove
                    string removeCode = request.code.StartsWith("infiniteStamina_")
                        ? "infiniteStaminaRemove_" + request.code.Substring(16)
                        : "infiniteStaminaRemove_" + request.code;
                    // A removal request forwarded to the host reuses the original request's id,
                    // requestID, duration and arguments.
                    ClientHostCommunication.HandleClientHostRequest(Giant.CloneRequestWithCode(request, removeCode), removeCode, 
                        (req) => EffectExecutor.ExecuteInfiniteStaminaRemove(req, Mod.Logger));
                }
            }
            catch (Exception ex)
            {
                Mod.Logger.Error($"InfiniteStamina Stop error: {ex}");
            }

            // Reset unconditionally, even if the removal threw.
            _targetActorID = -1;
            return EffectResponse.Finished(request.ID);
        }
    }
}
