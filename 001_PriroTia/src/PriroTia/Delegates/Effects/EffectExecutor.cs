using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using Mimic.Actors;
using BepInEx.Logging;
using UnityEngine;
using ConnectorLib.JSON;
using PriroTia.Delegates.Effects.Implementations;
using PriroTia.Network;

namespace PriroTia.Delegates.Effects
{
    /// <summary>
    /// Executes PriroTia game effects.
    /// </summary>
    public static class EffectExecutor
    {
        private static EffectResponse HandleMissingTargetPlayer(
            EffectRequest request,
            bool wasVoiceUIDProvided,
            ManualLogSource? logger,
            string defaultMessage = "Target player not found")
        {
            // A VoiceUID that no longer resolves to a player means the tracked effects for it can
            // never be removed through a normal removal request. They are dropped here so they do
            // not linger.
            if (wasVoiceUIDProvided)
            {
                var voiceUID = GameHelpers.GetTargetVoiceUIDFromRequest(request);
                if (!string.IsNullOrWhiteSpace(voiceUID))
                {
                    // Instance may be null before the mod finishes starting. In that case nothing
                    // is removed and the default failure is returned.
                    var removedTrackedEffects = PriroTiaMod.Instance?.RemoveStaleTrackedPlayerEffects(voiceUID) ?? false;
                    if (removedTrackedEffects)
                    {
                        logger?.Warning($"Removed stale player effects for unresolved VoiceUID={voiceUID}");
                        // This message replaces the default one only when something was actually
                        // removed, so the caller can tell a stale target apart from a player who
                        // was never present.
                        return EffectResponse.Failure(request.ID, "Target player no longer exists; removed stale effects");
                    }
                }
            }

            return EffectResponse.Failure(request.ID, defaultMessage);
        }

        /// <summary>
        /// Executes damage player effect: Subtracts 25% of the target player's max HP.
        /// The "damage" and "damagePlayer" codes target the requester, other codes use the TargetPlayerID parameter.
        /// </summary>
        public static EffectResponse ExecuteDamagePlayer(
            EffectRequest request,
            ManualLogSource? logger)
        {
            try
            {
                logger?.Msg($"[ExecuteDamagePlayer] Processing damage request: EffectCode={request?.code}");
                
                string effectCode = request?.code ?? string.Empty;
                // Empty or missing codes count as the requester-targeted damage effect, so a
                // request without a code damages the requester rather than failing the lookup.
                bool isTimedDamageEffect = string.IsNullOrEmpty(effectCode) || 
                                          string.Equals(effectCode, "damage", StringComparison.OrdinalIgnoreCase) ||
                                          string.Equals(effectCode, "damagePlayer", StringComparison.OrdinalIgnoreCase);
                
                bool wasVoiceUIDProvided;
                var targetPlayer = isTimedDamageEffect
                    ? GameHelpers.GetRequesterPlayer(request, logger)
                    : GameHelpers.GetTargetPlayer(request, out wasVoiceUIDProvided, logger);
                // The requester lookup never sets this flag, so it is set from the code instead:
                // false for "damage"/"damagePlayer", true for every other code. This must come
                // after the lookup, because the out argument is only definitely assigned on the
                // GetTargetPlayer branch.
                wasVoiceUIDProvided = !isTimedDamageEffect;
                if (targetPlayer == null)
                {
                    logger?.Error($"[ExecuteDamagePlayer] Target player not found. EffectCode={request.code}, WasVoiceUIDProvided={wasVoiceUIDProvided}");
                    // Only when a VoiceUID came with the request does HandleMissingTargetPlayer
                    // try to purge tracked effects. A missing requester always gets the plain
                    // failure message.
                    return HandleMissingTargetPlayer(request, wasVoiceUIDProvided, logger);
                }
                
                logger?.Msg($"[ExecuteDamagePlayer] Target player found: ActorID={targetPlayer.ActorID}, Name={targetPlayer.nickName ?? targetPlayer.gameObject.name}, WasVoiceUIDProvided={wasVoiceUIDProvided}");

                // Check if player is dead
                if (targetPlayer.dead)
                {
                    string playerName = targetPlayer.nickName ?? 
                                      targetPlayer.netSyncActorData?.actorName ?? 
                                      targetPlayer.gameObject.name ?? 
                                      "Player";
                    // A dead target fails instead of retrying, so a damage or heal request is not
                    // held until respawn.
                    return EffectResponse.Failure(request.ID, $"{playerName} is dead");
                }

                // Get current HP and max HP from target player's netSyncActorData
                long maxHP = targetPlayer.netSyncActorData.maxHP;
                // Both values are read before either update path runs, so the fallback newHP is
                // based on the HP as it was before this request.
                long currentHP = targetPlayer.netSyncActorData.hp;

                // Calculate 25% of max HP
                long damageAmount = maxHP / 4; // 25% = 1/4
                
                // Calculate new HP for the fallback path (minimum 1 HP)
                long newHP = Math.Max(1, currentHP - damageAmount);

                // Try using VActor.StatControlUnit.AdjustHP() for proper NetLib integration
                VActor? vActor = GameHelpers.GetVActor(targetPlayer) as VActor;
                if (vActor != null && vActor.StatControlUnit != null)
                {
                    // The amount is negated because AdjustHP takes a signed delta. Integer
                    // division rounds down: maxHP 101 gives damageAmount 25.
                    vActor.StatControlUnit.AdjustHP(-damageAmount, false);
                    ShowEffectNotificationToTarget(targetPlayer, "Damage", 0f, false, logger);
                    return EffectResponse.Success(request.ID);
                }
                else
                {
                    // Fallback to manual HP update
                    targetPlayer.UpdateHp(newHP, maxHP);
                    ShowEffectNotificationToTarget(targetPlayer, "Damage", 0f, false, logger);
                    return EffectResponse.Success(request.ID);
                }
            }
            catch (Exception ex)
            {
                logger?.Error($"ExecuteDamagePlayer error: {ex}");
                return EffectResponse.Failure(request.ID);
            }
        }

        /// <summary>
        /// Executes heal player effect: Adds 50% of the target player's max HP.
        /// Supports TargetPlayerID parameter to target specific player, otherwise defaults to requester.
        /// </summary>
        public static EffectResponse ExecuteHealPlayer(
            EffectRequest request,
            ManualLogSource? logger)
        {
            try
            {
                logger?.Msg($"[ExecuteHealPlayer] Processing heal request: EffectCode={request?.code}");
                
                var targetPlayer = GameHelpers.GetTargetPlayer(request, out bool wasVoiceUIDProvided, logger);
                if (targetPlayer == null)
                {
                    logger?.Error($"[ExecuteHealPlayer] Target player not found. EffectCode={request.code}, WasVoiceUIDProvided={wasVoiceUIDProvided}");
                    return HandleMissingTargetPlayer(request, wasVoiceUIDProvided, logger);
                }
                
                logger?.Msg($"[ExecuteHealPlayer] Target player found: ActorID={targetPlayer.ActorID}, Name={targetPlayer.nickName ?? targetPlayer.gameObject.name}, WasVoiceUIDProvided={wasVoiceUIDProvided}");

                // Check if player is dead
                if (targetPlayer.dead)
                {
                    string playerName = targetPlayer.nickName ?? 
                                      targetPlayer.netSyncActorData?.actorName ?? 
                                      targetPlayer.gameObject.name ?? 
                                      "Player";
                    return EffectResponse.Failure(request.ID, $"{playerName} is dead");
                }

                // Get player's max HP and current HP from target player's netSyncActorData
                long maxHP = targetPlayer.netSyncActorData.maxHP;
                long currentHP = targetPlayer.netSyncActorData.hp;
                
                // Check if player is already at full HP
                if (currentHP >= maxHP)
                {
                    logger?.Msg($"ExecuteHealPlayer: Target ActorID={targetPlayer.ActorID} is already at full health");
                    return EffectResponse.Failure(request.ID, "Player is at full health");
                }
                
                // Calculate 50% of max HP
                long healAmount = maxHP / 2; // 50% = 1/2
                
                // Calculate new HP (add heal amount)
                long newHP = Math.Min(maxHP, currentHP + healAmount);

                logger?.Msg($"ExecuteHealPlayer: max={maxHP}, current={currentHP}, heal={healAmount}, new={newHP}");

                // Try using VActor.StatControlUnit.InstantChargeHP() for proper NetLib integration
                VActor? vActor = GameHelpers.GetVActor(targetPlayer) as VActor;
                if (vActor != null && vActor.StatControlUnit != null)
                {
                    // healAmount is computed from maxHP, not from the missing HP. The cap at max
                    // only shows up explicitly in the fallback newHP.
                    vActor.StatControlUnit.InstantChargeHP(healAmount, false);
                    ShowEffectNotificationToTarget(targetPlayer, "Heal", 0f, false, logger);
                    return EffectResponse.Success(request.ID);
                }
                else
                {
                    // Fallback to manual HP update
                    targetPlayer.UpdateHp(newHP, maxHP);
                    ShowEffectNotificationToTarget(targetPlayer, "Heal", 0f, false, logger);
                    return EffectResponse.Success(request.ID);
                }
            }
            catch (Exception ex)
            {
                logger?.Error($"ExecuteHealPlayer error: {ex}");
                return EffectResponse.Failure(request.ID);
            }
        }

        /// <summary>
        /// Executes restore stamina effect: Restores 50% of the target player's stamina stat, capped at max.
        /// Supports TargetPlayerID parameter to target specific player, otherwise defaults to requester.
        /// </summary>
        public static EffectResponse ExecuteRestoreStamina(
            EffectRequest request,
            ManualLogSource? logger)
        {
            try
            {
                var targetPlayer = GameHelpers.GetTargetPlayer(request, out bool wasVoiceUIDProvided, logger);
                if (targetPlayer == null)
                {
                    // An explicitly named target that is gone fails, possibly purging stale
                    // effects. A missing requester retries instead, because it may just not have
                    // spawned yet.
                    return wasVoiceUIDProvided
                        ? HandleMissingTargetPlayer(request, wasVoiceUIDProvided, logger)
                        : EffectResponse.Retry(request.ID); // Wait for requester to spawn
                }

                // Check if player is dead - wait for respawn
                if (targetPlayer.dead)
                {
                    // A dead target retries instead of failing, unlike damage and heal, so the
                    // stamina change lands after respawn.
                    return EffectResponse.Retry(request.ID); // Wait for player to respawn
                }

                VActor? vActor = GameHelpers.GetVActor(targetPlayer) as VActor;
                if (vActor?.StatControlUnit == null)
                {
                    return EffectResponse.Failure(request.ID, "VActor/StatController null.");
                }

                var statController = vActor.StatControlUnit;

                // Get current stamina and max stamina (STAT_STA)
                long maxStamina = statController.GetSpecificStatValue(StatType.STAT_STA);
                long currentStamina = statController.GetCurrentStamina();

                // Calculate 50% of max stamina, capped so stamina does not exceed max
                long restoreAmount = maxStamina / 2; // 50% = 1/2
                if (currentStamina + restoreAmount > maxStamina)
                {
                    // Example: max 100, current 80 gives a restore of 50, capped to 20. If current
                    // is already at or above max, this becomes zero or negative and the guard
                    // below skips the call.
                    restoreAmount = maxStamina - currentStamina;
                }

                if (restoreAmount > 0)
                {
                    statController.RecoverStamina(restoreAmount);
                }

                // Update netSyncActorData
                targetPlayer.UpdateStamina(statController.GetCurrentStamina(), targetPlayer.netSyncActorData.maxStamina);

                logger?.Msg($"ExecuteRestoreStamina: Restored {restoreAmount} stamina for ActorID={targetPlayer.ActorID}");
                ShowEffectNotificationToTarget(targetPlayer, "Restore Stamina", 0f, false, logger);
                return EffectResponse.Success(request.ID);
            }
            catch (Exception ex)
            {
                logger?.Error($"ExecuteRestoreStamina error: {ex}");
                return EffectResponse.Failure(request.ID);
            }
        }

        /// <summary>
        /// Executes drain stamina effect: Drains 50% of the target player's stamina.
        /// Supports TargetPlayerID parameter to target specific player, otherwise defaults to requester.
        /// </summary>
        public static EffectResponse ExecuteDrainStamina(
            EffectRequest request,
            ManualLogSource? logger)
        {
            try
            {
                var targetPlayer = GameHelpers.GetTargetPlayer(request, out bool wasVoiceUIDProvided, logger);
                if (targetPlayer == null)
                {
                    return wasVoiceUIDProvided
                        ? HandleMissingTargetPlayer(request, wasVoiceUIDProvided, logger)
                        : EffectResponse.Retry(request.ID); // Wait for requester to spawn
                }

                // Check if player is dead - wait for respawn
                if (targetPlayer.dead)
                {
                    return EffectResponse.Retry(request.ID); // Wait for player to respawn
                }

                VActor? vActor = GameHelpers.GetVActor(targetPlayer) as VActor;
                if (vActor?.StatControlUnit == null)
                {
                    return EffectResponse.Failure(request.ID, "VActor/StatController null.");
                }

                var statController = vActor.StatControlUnit;

                // Get current stamina and max stamina (STAT_STA)
                long maxStamina = statController.GetSpecificStatValue(StatType.STAT_STA);
                long currentStamina = statController.GetCurrentStamina();

                // Calculate exactly 50% of max stamina
                long drainAmount = maxStamina / 2; // 50% = 1/2
                
                // Cap at current stamina if drain amount exceeds it
                if (drainAmount > currentStamina)
                {
                    // Example: max 100, current 30 gives a drain of 50, capped to 30, leaving 0.
                    // The drain is never allowed to exceed what the player has.
                    drainAmount = currentStamina;
                }

                // When current stamina is 0 the drain is 0 and ConsumeStamina is not called, but
                // the request still reports success and shows the notification.
                if (drainAmount > 0)
                {
                    statController.ConsumeStamina(drainAmount); // Directly drain 50% of max stamina
                }

                // Update netSyncActorData
                targetPlayer.UpdateStamina(statController.GetCurrentStamina(), targetPlayer.netSyncActorData.maxStamina);

                logger?.Msg($"ExecuteDrainStamina: Drained {drainAmount} stamina for ActorID={targetPlayer.ActorID}");
                ShowEffectNotificationToTarget(targetPlayer, "Drain Stamina", 0f, false, logger);
                return EffectResponse.Success(request.ID);
            }
            catch (Exception ex)
            {
                logger?.Error($"ExecuteDrainStamina error: {ex}");
                return EffectResponse.Failure(request.ID);
            }
        }

        /// <summary>
        /// Executes infinite stamina effect: Sets target's stamina to max and prevents stamina depletion.
        /// This effect periodically restores stamina to maximum, effectively preventing stamina consumption.
        /// </summary>
        /// <param name="request">Effect request containing StreamID, TargetClientID, and Code</param>
        /// <param name="logger">Logger instance for error reporting</param>
        /// <returns>EffectResponse indicating success, failure, or retry</returns>
        public static EffectResponse ExecuteInfiniteStamina(
            EffectRequest request,
            ManualLogSource? logger)
        {
            try
            {
                var targetPlayer = GameHelpers.GetTargetPlayer(request, out bool wasVoiceUIDProvided, logger);
                if (targetPlayer == null)
                {
                    return HandleMissingTargetPlayer(request, wasVoiceUIDProvided, logger);
                }

                if (targetPlayer.dead)
                {
                    // A dead target fails here with the not-found message instead of retrying,
                    // unlike the single-shot stamina effects.
                    return EffectResponse.Failure(request.ID, "Target player not found.");
                }

                // Infinite and no stamina are mutually exclusive per actor. While no-stamina is
                // active this request retries every 500 ms instead of overriding it.
                if (ActiveNoStaminaTargets.ContainsKey(targetPlayer.ActorID))
                {
                    return EffectResponse.Retry(request.ID, 500L, null);
                }

                VActor? vActor = GameHelpers.GetVActor(targetPlayer) as VActor;
                if (vActor?.StatControlUnit == null)
                {
                    return EffectResponse.Failure(request.ID, "VActor/StatController null.");
                }

                var statController = vActor.StatControlUnit;

                // Get current stamina and max stamina (STAT_STA)
                long maxStamina = statController.GetSpecificStatValue(StatType.STAT_STA);
                long currentStamina = statController.GetCurrentStamina();

                // This tops stamina up to max. A value already at or above max needs nothing.
                long staminaNeeded = maxStamina - currentStamina;
                if (staminaNeeded > 0)
                {
                    statController.RecoverStamina(staminaNeeded);
                }

                // Update netSyncActorData
                targetPlayer.UpdateStamina(statController.GetCurrentStamina(), targetPlayer.netSyncActorData.maxStamina);

                // The actor is marked active only after stamina is filled. The tick method relies
                // on this marker, and the no-stamina request checks it to refuse overlap.
                ActiveInfiniteStaminaTargets[targetPlayer.ActorID] = 0;
                logger?.Msg($"ExecuteInfiniteStamina: Activated for ActorID={targetPlayer.ActorID}");
                // The 30 s here only controls how long the on-screen timer shows. The actual
                // duration is governed by the caller's tick and removal requests.
                ShowEffectNotificationToTarget(targetPlayer, "Infinite Stamina", 30f, false, logger);
                return EffectResponse.Success(request.ID);
            }
            catch (Exception ex)
            {
                logger?.Error($"ExecuteInfiniteStamina error: {ex}");
                return EffectResponse.Failure(request.ID);
            }
        }

        /// <summary>
        /// Executes no stamina effect: Sets target's stamina to 0 and prevents recovery.
        /// Periodically consumes stamina to keep it at 0 during the effect duration.
        /// Supports TargetPlayerID parameter to target specific player, otherwise defaults to requester.
        /// </summary>
        public static EffectResponse ExecuteNoStamina(
            EffectRequest request,
            ManualLogSource? logger)
        {
            try
            {
                var targetPlayer = GameHelpers.GetTargetPlayer(request, out bool wasVoiceUIDProvided, logger);
                if (targetPlayer == null)
                {
                    return HandleMissingTargetPlayer(request, wasVoiceUIDProvided, logger);
                }

                // Check if player is dead
                if (targetPlayer.dead)
                {
                    return EffectResponse.Failure(request.ID, "Target player not found.");
                }

                // This is the mirror of the infinite-stamina check: no-stamina waits while
                // infinite stamina is active on the same actor.
                if (ActiveInfiniteStaminaTargets.ContainsKey(targetPlayer.ActorID))
                {
                    return EffectResponse.Retry(request.ID, 500L, null);
                }

                // Get VActor and StatController
                VActor? vActor = GameHelpers.GetVActor(targetPlayer) as VActor;
                if (vActor?.StatControlUnit == null)
                {
                    return EffectResponse.Failure(request.ID, "VActor/StatController null.");
                }

                var statController = vActor.StatControlUnit;

                // Set stamina to 0
                long currentStamina = statController.GetCurrentStamina();
                if (currentStamina > 0)
                {
                    // Consuming exactly the current amount brings stamina to 0. A player already
                    // at 0 is left untouched.
                    statController.ConsumeStamina(currentStamina);
                }

                // Update netSyncActorData
                targetPlayer.UpdateStamina(statController.GetCurrentStamina(), targetPlayer.netSyncActorData.maxStamina);

                // Marked active after stamina reaches 0, so the ticks keep it there and infinite
                // stamina is refused until removal.
                ActiveNoStaminaTargets[targetPlayer.ActorID] = 0;
                logger?.Msg($"ExecuteNoStamina: Activated for ActorID={targetPlayer.ActorID}");
                ShowEffectNotificationToTarget(targetPlayer, "No Stamina", 30f, false, logger);
                return EffectResponse.Success(request.ID);
            }
            catch (Exception ex)
            {
                logger?.Error($"ExecuteNoStamina error: {ex}");
                return EffectResponse.Failure(request.ID);
            }
        }

        /// <summary>
        /// Executes infinite stamina remove effect: Clears stamina state and sends removal notification to target.
        /// </summary>
        public static EffectResponse ExecuteInfiniteStaminaRemove(
            EffectRequest request,
            ManualLogSource? logger)
        {
            try
            {
                var targetPlayer = GameHelpers.GetTargetPlayer(request, out bool wasVoiceUIDProvided, logger);
                if (targetPlayer == null)
                {
                    return HandleMissingTargetPlayer(request, wasVoiceUIDProvided, logger);
                }

                // TryRemove does nothing if the actor was not tracked, so a duplicate or late
                // removal still succeeds and still hides the notification.
                ActiveInfiniteStaminaTargets.TryRemove(targetPlayer.ActorID, out _);
                ShowEffectNotificationToTarget(targetPlayer, "Infinite Stamina", 0f, true, logger);

                logger?.Msg($"ExecuteInfiniteStaminaRemove: Sent removal to ActorID={targetPlayer.ActorID}");
                return EffectResponse.Success(request.ID);
            }
            catch (Exception ex)
            {
                logger?.Error($"ExecuteInfiniteStaminaRemove error: {ex}");
                return EffectResponse.Failure(request.ID);
            }
        }

        /// <summary>
        /// Executes no stamina remove effect: Clears no-stamina state and sends removal notification to target.
        /// </summary>
        public static EffectResponse ExecuteNoStaminaRemove(
            EffectRequest request,
            ManualLogSource? logger)
        {
            try
            {
                var targetPlayer = GameHelpers.GetTargetPlayer(request, out bool wasVoiceUIDProvided, logger);
                if (targetPlayer == null)
                {
                    return HandleMissingTargetPlayer(request, wasVoiceUIDProvided, logger);
                }

                // Same as the infinite-stamina removal: an untracked actor is not an error.
                ActiveNoStaminaTargets.TryRemove(targetPlayer.ActorID, out _);
                ShowEffectNotificationToTarget(targetPlayer, "No Stamina", 0f, true, logger);

                logger?.Msg($"ExecuteNoStaminaRemove: Sent removal to ActorID={targetPlayer.ActorID}");
                return EffectResponse.Success(request.ID);
            }
            catch (Exception ex)
            {
                logger?.Error($"ExecuteNoStaminaRemove error: {ex}");
                return EffectResponse.Failure(request.ID);
            }
        }

        /// <summary>
        /// Executes infinite stamina tick: Maintains stamina at max for target player.
        /// </summary>
        public static EffectResponse ExecuteInfiniteStaminaTick(
            EffectRequest request,
            ManualLogSource? logger)
        {
            try
            {
                // The VoiceUID flag is ignored in ticks. A missing target never purges stale
                // effects or fails here.
                var targetPlayer = GameHelpers.GetTargetPlayer(request, out _, logger);
                if (targetPlayer == null || targetPlayer.dead)
                {
                    // Success is returned for a gone or dead target so that a missing player does
                    // not turn into repeated retries or failures of the tick.
                    return EffectResponse.Success(request.ID); // Stop ticking if target is gone
                }

                // Each tick re-marks the actor, so a tick arriving after removal makes the actor
                // active again until the next removal.
                ActiveInfiniteStaminaTargets[targetPlayer.ActorID] = 0;
                // If no-stamina is also active, this tick leaves stamina alone so the two ticks do
                // not fight over the value every cycle.
                if (ActiveNoStaminaTargets.ContainsKey(targetPlayer.ActorID))
                {
                    return EffectResponse.Success(request.ID);
                }

                VActor? vActor = GameHelpers.GetVActor(targetPlayer) as VActor;
                if (vActor?.StatControlUnit == null)
                {
                    // A missing controller skips this tick silently instead of failing the timed
                    // effect.
                    return EffectResponse.Success(request.ID);
                }

                var statController = vActor.StatControlUnit;
                long maxStamina = statController.GetSpecificStatValue(StatType.STAT_STA);
                long currentStamina = statController.GetCurrentStamina();

                long staminaNeeded = maxStamina - currentStamina;
                if (staminaNeeded > 0)
                {
                    statController.RecoverStamina(staminaNeeded);
                }

                targetPlayer.UpdateStamina(statController.GetCurrentStamina(), targetPlayer.netSyncActorData.maxStamina);

                return EffectResponse.Success(request.ID);
            }
            catch (Exception ex)
            {
                logger?.Error($"ExecuteInfiniteStaminaTick error: {ex}");
                return EffectResponse.Failure(request.ID);
            }
        }

        /// <summary>
        /// Executes no stamina tick: Maintains stamina at 0 for target player.
        /// </summary>
        public static EffectResponse ExecuteNoStaminaTick(
            EffectRequest request,
            ManualLogSource? logger)
        {
            try
            {
                var targetPlayer = GameHelpers.GetTargetPlayer(request, out _, logger);
                if (targetPlayer == null || targetPlayer.dead)
                {
                    return EffectResponse.Success(request.ID); // Stop ticking if target is gone
                }

                // Same re-marking as the infinite tick. A late tick re-registers the actor.
                ActiveNoStaminaTargets[targetPlayer.ActorID] = 0;
                // Infinite stamina takes precedence when both markers are set: this tick then does
                // nothing.
                if (ActiveInfiniteStaminaTargets.ContainsKey(targetPlayer.ActorID))
                {
                    return EffectResponse.Success(request.ID);
                }

                VActor? vActor = GameHelpers.GetVActor(targetPlayer) as VActor;
                if (vActor?.StatControlUnit == null)
                {
                    return EffectResponse.Success(request.ID);
                }

                var statController = vActor.StatControlUnit;
                long currentStamina = statController.GetCurrentStamina();

                // Draining the whole current amount each tick keeps stamina pinned at 0 against
                // natural regeneration between ticks.
                if (currentStamina > 0)
                {
                    statController.ConsumeStamina(currentStamina);
                }

                targetPlayer.UpdateStamina(statController.GetCurrentStamina(), targetPlayer.netSyncActorData.maxStamina);

                return EffectResponse.Success(request.ID);
            }
            catch (Exception ex)
            {
                logger?.Error($"ExecuteNoStaminaTick error: {ex}");
                return EffectResponse.Failure(request.ID);
            }
        }

        // Track active infinite stamina targets (ActorID)
        private static readonly ConcurrentDictionary<int, byte> ActiveInfiniteStaminaTargets = new ConcurrentDictionary<int, byte>();
        
        // Track active no stamina targets (ActorID)
        private static readonly ConcurrentDictionary<int, byte> ActiveNoStaminaTargets = new ConcurrentDictionary<int, byte>();

        /// <summary>
        /// Executes add 100 currency effect: Adds 100 currency using AddCurrency().
        /// This effect works in the maintenance room.
        /// </summary>
        public static EffectResponse ExecuteAddCurrency(
            EffectRequest request,
            ManualLogSource? logger,
            int? currencyAmount = 100)
        {
            try
            {
                // Currency exists only on the maintenance room, so outside it the request retries
                // until the room becomes available.
                var room = GameHelpers.GetMaintenanceRoom();
                if (room == null)
                {
                    return EffectResponse.Retry(request.ID); // Maintenance room not available yet
                }

                // AddCurrency is reached by name through reflection. If the member is absent, the
                // request fails rather than retrying.
                var methodInfo = room.GetType().GetMethod("AddCurrency", BindingFlags.Public | BindingFlags.Instance);
                if (methodInfo == null)
                {
                    return EffectResponse.Failure(request.ID);
                }

                // A null currencyAmount throws here and is turned into a failure by the catch.
                // Callers must pass a value or rely on the default 100.
                methodInfo.Invoke(room, new object[] { currencyAmount!.Value });
                var requester = GameHelpers.GetRequesterPlayer(request, logger);
                // Currency is shared through the room, so the notification is only shown to a
                // requester who is actually in the maintenance room.
                if (requester != null && GameHelpers.IsPlayerInMaintenanceRoom(requester))
                {
                    ShowEffectNotificationToTarget(requester, "Add Currency", 0f, false, logger);
                }
                return EffectResponse.Success(request.ID);
            }
            catch (Exception ex)
            {
                logger?.Error($"ExecuteAddCurrency error: {ex}");
                return EffectResponse.Failure(request.ID);
            }
        }

        /// <summary>
        /// Executes remove currency effect: Removes 50 currency, or removes all currency if player has less than 50.
        /// Uses AddCurrency() with negative value for all remove currency effects.
        /// </summary>
        public static EffectResponse ExecuteRemoveCurrency(
            EffectRequest request,
            ManualLogSource? logger,
            int? currencyAmount = -50)
        {
            try
            {
                var room = GameHelpers.GetMaintenanceRoom();
                if (room == null)
                {
                    return EffectResponse.Retry(request.ID); // Maintenance room not available yet
                }

                var addCurrencyMethod = room.GetType().GetMethod("AddCurrency", BindingFlags.Public | BindingFlags.Instance);
                if (addCurrencyMethod == null)
                {
                    return EffectResponse.Failure(request.ID);
                }

                int currentCurrency = GameHelpers.GetCurrentCurrency();
                // Math.Abs accepts the amount with either sign, so both -50 and 50 remove 50.
                int desiredRemovalAmount = Math.Abs(currencyAmount!.Value);
                // Example: the player has 30 and 50 is requested, so 30 is removed. The balance is
                // never driven below 0.
                int actualRemovalAmount = Math.Min(desiredRemovalAmount, currentCurrency);

                if (actualRemovalAmount > 0)
                {
                    // Removal goes through AddCurrency with a negated amount, since the room
                    // exposes no separate remove method here.
                    addCurrencyMethod.Invoke(room, new object[] { -actualRemovalAmount });
                    var requester = GameHelpers.GetRequesterPlayer(request, logger);
                    if (requester != null && GameHelpers.IsPlayerInMaintenanceRoom(requester))
                    {
                        ShowEffectNotificationToTarget(requester, "Remove Currency", 0f, false, logger);
                    }
                    return EffectResponse.Success(request.ID);
                }
                else
                {
                    // Player has no currency, return failure directly
                    return EffectResponse.Failure(request.ID);
                }
            }
            catch (Exception ex)
            {
                logger?.Error($"ExecuteRemoveCurrency error: {ex}");
                return EffectResponse.Failure(request.ID);
            }
        }

        /// <summary>
        /// Executes speed boost effect: Increases target's movement speed by 50%.
        /// Supports TargetPlayerID parameter to target specific player, otherwise defaults to requester.
        /// </summary>
        /// <param name="originalWalkSpeed">Stored original walk speed (captured on first execution)</param>
        /// <param name="originalRunSpeed">Stored original run speed (captured on first execution)</param>
        /// <param name="storedWalkSpeed">Output: original walk speed captured by this call (if not already stored)</param>
        /// <param name="storedRunSpeed">Output: original run speed captured by this call (if not already stored)</param>
        public static EffectResponse ExecuteSpeedBoost(
            EffectRequest request,
            float? originalWalkSpeed,
            float? originalRunSpeed,
            out float? storedWalkSpeed,
            out float? storedRunSpeed,
            ManualLogSource? logger,
            float? speedMultiplier = 1.5f)
        {
            // Initialize output parameters with input values
            storedWalkSpeed = originalWalkSpeed;
            // The outputs start as the inputs, so the caller's stored originals survive unchanged
            // if the method returns early or throws.
            storedRunSpeed = originalRunSpeed;

            try
            {
                var targetPlayer = GameHelpers.GetTargetPlayer(request, out bool wasVoiceUIDProvided, logger);
                if (targetPlayer == null || targetPlayer.dead)
                {
                    // Both a missing and a dead target retry. There is no stale-effect purge for
                    // speed effects.
                    return EffectResponse.Retry(request.ID);
                }

                // Get current speed from target player
                long currentWalkSpeed = targetPlayer.netSyncActorData.MoveSpeedWalk;
                long currentRunSpeed = targetPlayer.netSyncActorData.MoveSpeedRun;

                // Calculate delta explicitly so negation is exact regardless of setter overrides.
                long walkDelta = (long)(currentWalkSpeed * (speedMultiplier!.Value - 1f));
                long runDelta = (long)(currentRunSpeed * (speedMultiplier.Value - 1f));

                // Store originals on first execution via output parameters
                if (!storedWalkSpeed.HasValue)
                {
                    storedWalkSpeed = currentWalkSpeed;
                }

                if (!storedRunSpeed.HasValue)
                {
                    storedRunSpeed = currentRunSpeed;
                }

                // Applying again overwrites the previous state for this actor. The earlier delta
                // is no longer tracked, and removal only undoes the latest one.
                ActiveSpeedBoosts[targetPlayer.ActorID] = new SpeedEffectState
                {
                    OriginalWalkSpeed = currentWalkSpeed,
                    OriginalRunSpeed = currentRunSpeed,
                    WalkDelta = walkDelta,
                    RunDelta = runDelta
                };

                VActor? vActor = GameHelpers.GetVActor(targetPlayer) as VActor;
                if (vActor?.StatControlUnit != null)
                {
                    // The stat controller and netSyncActorData are adjusted separately. Each is
                    // updated with the same delta so the two agree.
                    vActor.StatControlUnit.AddDebugStat(StatType.STAT_WALK, walkDelta);
                    vActor.StatControlUnit.AddDebugStat(StatType.STAT_RUN, runDelta);
                }

                // Written from the values read at the start of this call, not re-read, so any
                // change made by AddDebugStat is not added twice.
                targetPlayer.netSyncActorData.MoveSpeedWalk = currentWalkSpeed + walkDelta;
                targetPlayer.netSyncActorData.MoveSpeedRun = currentRunSpeed + runDelta;

                ShowEffectNotificationToTarget(targetPlayer, "Speed Boost", 30f, false, logger);
                return EffectResponse.Success(request.ID);
            }
            catch (Exception ex)
            {
                logger?.Error($"ExecuteSpeedBoost error: {ex}");
                return EffectResponse.Failure(request.ID);
            }
        }

        /// <summary>
        /// Executes slow down effect: Decreases target's movement speed by 50%.
        /// Supports TargetPlayerID parameter to target specific player, otherwise defaults to requester.
        /// </summary>
        /// <param name="originalWalkSpeed">Stored original walk speed (captured on first execution)</param>
        /// <param name="originalRunSpeed">Stored original run speed (captured on first execution)</param>
        /// <param name="storedWalkSpeed">Output: original walk speed captured by this call (if not already stored)</param>
        /// <param name="storedRunSpeed">Output: original run speed captured by this call (if not already stored)</param>
        public static EffectResponse ExecuteSlowDown(
            EffectRequest request,
            float? originalWalkSpeed,
            float? originalRunSpeed,
            out float? storedWalkSpeed,
            out float? storedRunSpeed,
            ManualLogSource? logger,
            float? speedMultiplier = 0.5f)
        {
            // Initialize output parameters with input values
            storedWalkSpeed = originalWalkSpeed;
            storedRunSpeed = originalRunSpeed;

            try
            {
                var targetPlayer = GameHelpers.GetTargetPlayer(request, out bool wasVoiceUIDProvided, logger);
                if (targetPlayer == null || targetPlayer.dead)
                {
                    return EffectResponse.Retry(request.ID);
                }

                // Get current speed from target player
                long currentWalkSpeed = targetPlayer.netSyncActorData.MoveSpeedWalk;
                long currentRunSpeed = targetPlayer.netSyncActorData.MoveSpeedRun;

                // Calculate delta explicitly so negation is exact regardless of setter overrides.
                long walkDelta = (long)(currentWalkSpeed * (speedMultiplier!.Value - 1f));
                long runDelta = (long)(currentRunSpeed * (speedMultiplier.Value - 1f));

                // Store originals on first execution via output parameters
                if (!storedWalkSpeed.HasValue)
                {
                    storedWalkSpeed = currentWalkSpeed;
                }

                if (!storedRunSpeed.HasValue)
                {
                    storedRunSpeed = currentRunSpeed;
                }

                // Slow downs are tracked separately from boosts, so one actor can hold both states
                // and each removal undoes only its own delta.
                ActiveSlowDowns[targetPlayer.ActorID] = new SpeedEffectState
                {
                    OriginalWalkSpeed = currentWalkSpeed,
                    OriginalRunSpeed = currentRunSpeed,
                    WalkDelta = walkDelta,
                    RunDelta = runDelta
                };

                VActor? vActor = GameHelpers.GetVActor(targetPlayer) as VActor;
                if (vActor?.StatControlUnit != null)
                {
                    vActor.StatControlUnit.AddDebugStat(StatType.STAT_WALK, walkDelta);
                    vActor.StatControlUnit.AddDebugStat(StatType.STAT_RUN, runDelta);
                }

                targetPlayer.netSyncActorData.MoveSpeedWalk = currentWalkSpeed + walkDelta;
                targetPlayer.netSyncActorData.MoveSpeedRun = currentRunSpeed + runDelta;

                ShowEffectNotificationToTarget(targetPlayer, "Slow Down", 30f, false, logger);
                return EffectResponse.Success(request.ID);
            }
            catch (Exception ex)
            {
                logger?.Error($"ExecuteSlowDown error: {ex}");
                return EffectResponse.Failure(request.ID);
            }
        }

        /// <summary>
        /// Executes remove speed boost effect: Restores original movement speed.
        /// </summary>
        public static EffectResponse ExecuteSpeedBoostRemove(
            EffectRequest request,
            ManualLogSource? logger)
        {
            return ExecuteSpeedEffectRemove(request, ActiveSpeedBoosts, "Speed Boost", logger);
        }

        /// <summary>
        /// Executes remove slow down effect: Restores original movement speed.
        /// </summary>
        public static EffectResponse ExecuteSlowDownRemove(
            EffectRequest request,
            ManualLogSource? logger)
        {
            return ExecuteSpeedEffectRemove(request, ActiveSlowDowns, "Slow Down", logger);
        }

        /// <summary>
        /// These are keyed by ActorID and hold the delta needed to undo exactly one application
        /// (and the pre-effect speed).
        /// </summary>
        private static readonly ConcurrentDictionary<int, SpeedEffectState> ActiveSpeedBoosts = new ConcurrentDictionary<int, SpeedEffectState>();
        private static readonly ConcurrentDictionary<int, SpeedEffectState> ActiveSlowDowns = new ConcurrentDictionary<int, SpeedEffectState>();

        private sealed class SpeedEffectState
        {
            public long OriginalWalkSpeed { get; set; }
            public long OriginalRunSpeed { get; set; }
            public long WalkDelta { get; set; }
            public long RunDelta { get; set; }
        }

        /// <summary>
        /// Shared undo for boost and slow down. Every outcome, including a missing target or no
        /// tracked state, reports Finished so a duplicate removal ends the effect instead of
        /// retrying.
        /// </summary>
        private static EffectResponse ExecuteSpeedEffectRemove(
            EffectRequest request,
            ConcurrentDictionary<int, SpeedEffectState> stateStore,
            string notificationName,
            ManualLogSource? logger)
        {
            try
            {
                var targetPlayer = GameHelpers.GetTargetPlayer(request, out bool wasVoiceUIDProvided, logger);
                if (targetPlayer == null)
                {
                    return EffectResponse.Finished(request.ID);
                }

                // TryRemove takes the state out atomically, so two concurrent removals cannot both
                // subtract the delta.
                if (!stateStore.TryRemove(targetPlayer.ActorID, out var effectState))
                {
                    return EffectResponse.Finished(request.ID);
                }

                VActor? vActor = GameHelpers.GetVActor(targetPlayer) as VActor;
                if (vActor?.StatControlUnit != null)
                {
                    // This subtracts the stored delta: for a slow down of -200 it adds 200 back.
                    vActor.StatControlUnit.AddDebugStat(StatType.STAT_WALK, -effectState.WalkDelta);
                    vActor.StatControlUnit.AddDebugStat(StatType.STAT_RUN, -effectState.RunDelta);
                }

                // The synced speed loses the same delta, so an overlapping boost and slow down
                // each undo only their own part.
                targetPlayer.netSyncActorData.MoveSpeedWalk -= effectState.WalkDelta;
                targetPlayer.netSyncActorData.MoveSpeedRun -= effectState.RunDelta;

                ShowEffectNotificationToTarget(targetPlayer, notificationName, 0f, true, logger);
                return EffectResponse.Finished(request.ID);
            }
            catch (Exception ex)
            {
                logger?.Error($"ExecuteSpeedEffectRemove error: {ex}");
                return EffectResponse.Failure(request.ID);
            }
        }

        /// <summary>
        /// Executes spawn item effect: Spawns the given item near the local player.
        /// </summary>
        public static EffectResponse ExecuteSpawnRandomItem(
            EffectRequest request,
            ManualLogSource? logger,
            int itemId = 1)
        {
            try
            {
                // The item spawns near the local player, not the requester or a named target.
                var requester = GameHelpers.GetLocalPlayer();
                if (requester == null || requester.dead)
                {
                    return EffectResponse.Retry(request.ID); // Requester dead or invalid - retry when respawned/valid
                }

                var room = GameHelpers.GetCurrentRoom();
                if (room == null)
                {
                    return EffectResponse.Retry(request.ID); // Room not loaded yet - retry when room is available
                }

                // Get VActor for spawn position calculation
                VActor? requesterVActor = GameHelpers.GetVActor(requester) as VActor;
                // Without a VActor the request fails instead of retrying.
                if (requesterVActor == null)
                {
                    return EffectResponse.Failure(request.ID);
                }

                // Spawn item near the player
                return SpawnItem(itemId, room, requesterVActor, requester, request.ID, logger);
            }
            catch (Exception ex)
            {
                logger?.Error($"ExecuteSpawnRandomItem error: {ex}");
                return EffectResponse.Failure(request.ID);
            }
        }

        /// <summary>
        /// Executes spawn monster near host with specified monster type.
        /// </summary>
        public static EffectResponse ExecuteSpawnMonster(
            EffectRequest request,
            ManualLogSource? logger,
            int monsterIdToSpawn = 1)
        {
            try
            {
                var host = GameHelpers.GetLocalPlayer();
                if (host == null || host.dead)
                {
                    return EffectResponse.Retry(request.ID); // Host dead or invalid - retry when respawned/valid
                }

                var room = GameHelpers.GetCurrentRoom();
                if (room == null)
                {
                    return EffectResponse.Retry(request.ID); // Room not loaded yet - retry when room is available
                }

                var dataManager = GameHelpers.GetDataManager();
                if (dataManager == null)
                {
                    return EffectResponse.Failure(request.ID);
                }

                // Get ExcelDataManager
                var excelDataManagerProperty = dataManager.GetType().GetProperty("ExcelDataManager", BindingFlags.Public | BindingFlags.Instance);
                if (excelDataManagerProperty == null)
                {
                    return EffectResponse.Failure(request.ID);
                }

                var excelDataManager = excelDataManagerProperty.GetValue(dataManager);
                if (excelDataManager == null)
                {
                    return EffectResponse.Failure(request.ID);
                }

                // Get monster info
                var getMonsterInfoMethod = excelDataManager.GetType().GetMethod("GetMonsterInfo", BindingFlags.Public | BindingFlags.Instance);
                if (getMonsterInfoMethod == null)
                {
                    return EffectResponse.Failure(request.ID);
                }

                // A null result means the id has no monster entry, so nothing is spawned for
                // unknown ids.
                var monsterInfo = getMonsterInfoMethod.Invoke(excelDataManager, new object[] { monsterIdToSpawn });
                if (monsterInfo == null)
                {
                    return EffectResponse.Failure(request.ID);
                }

                // Get host position for spawn position calculation
                Vector3 hostPosition = GameHelpers.GetCurrentPosition(host);
                Transform hostTransform = host.transform;
                bool isIndoor = GameHelpers.IsIndoor(host);
                
                // Calculate spawn position in front of host
                Vector3 hostForward = hostTransform.forward;
                Vector3 hostRight = hostTransform.right;
                
                // Spawn 3 meters in front, with a random lateral offset, on the host's height
                Vector3 spawnOffset = hostForward * 3f + hostRight * UnityEngine.Random.Range(-1.5f, 1.5f);
                spawnOffset.y = 0f;
                
                Vector3 spawnPosition3D = hostPosition + spawnOffset;
                
                // Use room's FindNearestPoly to get proper position on navigation mesh
                float spawnSearchExtents = 1.5f;
                Vector3 correctedSpawnPosition;
                var findNearestPolyMethod = typeof(IVroom).GetMethod("FindNearestPoly", BindingFlags.Public | BindingFlags.Instance);
                if (findNearestPolyMethod != null)
                {
                    // Through reflection the out parameter is written back into the argument
                    // array, so the snapped position is read from index 1 after the call.
                    object[] findPolyParams = new object[] { spawnPosition3D, Vector3.zero, spawnSearchExtents };
                    bool foundPoly = (bool)findNearestPolyMethod.Invoke(room, findPolyParams);
                    // If no navmesh polygon lies within 1.5 of the point, the unsnapped position
                    // is used as is.
                    correctedSpawnPosition = foundPoly ? (Vector3)findPolyParams[1] : spawnPosition3D;
                }
                else
                {
                    // Fallback if FindNearestPoly not available: use calculated position
                    correctedSpawnPosition = spawnPosition3D;
                }

                // Random facing rotation (0-360 degrees around Y axis)
                float randomYRotation = UnityEngine.Random.Range(0f, 360f);
                
                // Create PosWithRot from corrected position and rotation
                ReluProtocol.PosWithRot spawnPositionData = new ReluProtocol.PosWithRot
                {
                    pos = correctedSpawnPosition,
                    rot = new Vector3(0f, randomYRotation, 0f)
                };

                // Spawn monster
                var createMonsterMethod = room.GetType().GetMethod("CreateMonster", BindingFlags.Public | BindingFlags.Instance);
                if (createMonsterMethod == null)
                {
                    return EffectResponse.Failure(request.ID);
                }
                
                // For PriroTia effects, use a default spawn reason
                ReluProtocol.Enum.ReasonOfSpawn reasonSpawn = (ReluProtocol.Enum.ReasonOfSpawn)8;
                
                // CreateMonster signature: (int monsterID, ReluProtocol.PosWithRot serverSpawnDirectData, bool isIndoor, string _ownerMemberKey, string _appointedMemberKeyForTag, ReluProtocol.Enum.ReasonOfSpawn reasonSpawn)
                var createResult = createMonsterMethod.Invoke(room, new object[] { monsterIdToSpawn, spawnPositionData, isIndoor, "", "", reasonSpawn });
                if (createResult == null)
                {
                    return EffectResponse.Failure(request.ID);
                }
                
                // Show effect notification on requester's client for monster spawn
                var localPlayer = GameHelpers.GetLocalPlayer();
                // The local player is re-read after the spawn and skipped if gone, since the host
                // may have died or left during the call.
                if (localPlayer != null)
                {
                    ShowEffectNotificationToTarget(localPlayer, "Spawn Monster", 0f, false, logger);
                }

                return EffectResponse.Success(request.ID);
            }
            catch (Exception ex)
            {
                logger?.Error($"ExecuteSpawnMonster error: {ex}");
                return EffectResponse.Failure(request.ID);
            }
        }

        /// <summary>
        /// Executes bind effect: Applies bind CC effect to the target player.
        /// Supports TargetPlayerID parameter to target specific player, otherwise defaults to requester.
        /// </summary>
        /// <param name="request">Effect request containing StreamID, TargetClientID, and Code</param>
        /// <param name="durationSeconds">Duration of the bind effect in seconds</param>
        /// <param name="logger">Logger instance for error reporting</param>
        /// <returns>EffectResponse indicating success, failure, or retry</returns>
        public static EffectResponse ExecuteBind(
            EffectRequest request,
            float durationSeconds,
            ManualLogSource? logger)
        {
            try
            {
                var targetPlayer = GameHelpers.GetTargetPlayer(request, out bool wasVoiceUIDProvided, logger);
                if (targetPlayer == null)
                {
                    // The default message is overridden only to add the trailing period.
                    // Stale-effect cleanup still runs when a VoiceUID was given.
                    return HandleMissingTargetPlayer(request, wasVoiceUIDProvided, logger, "Target player not found.");
                }

                // Check if player is dead
                if (targetPlayer.dead)
                {
                    string playerName = targetPlayer.nickName ?? 
                                      targetPlayer.netSyncActorData?.actorName ?? 
                                      targetPlayer.gameObject.name ?? 
                                      "Player";
                    return EffectResponse.Failure(request.ID, $"{playerName} is dead.");
                }

                // Get VActor and apply Bind effect dynamically
                VActor? vActor = GameHelpers.GetVActor(targetPlayer) as VActor;
                if (vActor == null)
                {
                    logger?.Error($"ExecuteBind: VActor is null");
                    return EffectResponse.Failure(request.ID, "Failed to get VActor for target player.");
                }

                // Apply Bind CC effect using StatusEffectHelper
                int targetActorID = targetPlayer.ActorID;
                // ApplyCCEffect returning false means the CC was not applied, and in that case no
                // network state or notification is sent.
                if (StatusEffectHelper.ApplyCCEffect(vActor, "Bind", durationSeconds, targetActorID, logger))
                {
                    string playerName = targetPlayer.nickName ?? 
                                      targetPlayer.netSyncActorData?.actorName ?? 
                                      targetPlayer.gameObject.name ?? 
                                      "Player";

                    logger?.Msg($"[BIND_DEBUG_V2] ExecuteBind: Applied bind effect to {playerName} (ActorID={targetPlayer.ActorID}) for {durationSeconds} seconds");

                    // Send bind state to client via network
                    PriroTiaNetworkHandler.SendBindStateToPlayer(targetPlayer.ActorID, false, logger);
                    
                    // Display effect notification UI
                    ShowEffectNotificationToTarget(targetPlayer, "Bind", durationSeconds, false, logger);

                    return EffectResponse.Success(request.ID);
                }
                else
                {
                    return EffectResponse.Failure(request.ID, "Failed to apply bind effect.");
                }
            }
            catch (Exception ex)
            {
                logger?.Error($"ExecuteBind error: {ex}");
                return EffectResponse.Failure(request.ID);
            }
        }

        /// <summary>
        /// Executes bind remove effect: Removes bind CC effect from target player.
        /// Supports TargetPlayerID parameter to target specific player, otherwise defaults to requester.
        /// </summary>
        /// <param name="request">Effect request containing StreamID, TargetClientID, and Code</param>
        /// <param name="logger">Logger instance for error reporting</param>
        /// <returns>EffectResponse indicating success, failure, or retry</returns>
        public static EffectResponse ExecuteBindRemove(
            EffectRequest request,
            ManualLogSource? logger)
        {
            try
            {
                var targetPlayer = GameHelpers.GetTargetPlayer(request, out bool wasVoiceUIDProvided, logger);
                if (targetPlayer == null)
                {
                    return HandleMissingTargetPlayer(request, wasVoiceUIDProvided, logger, "Target player not found.");
                }

                // Get VActor and dispel Bind effect dynamically
                VActor? vActor = GameHelpers.GetVActor(targetPlayer) as VActor;
                if (vActor == null)
                {
                    logger?.Error($"ExecuteBindRemove: VActor is null");
                    return EffectResponse.Failure(request.ID, "Failed to get VActor for target player.");
                }

                // Remove Bind CC effect using StatusEffectHelper
                StatusEffectHelper.DispelCCEffect(vActor, "Bind", logger);
                
                logger?.Msg($"[BIND_DEBUG_V2] ExecuteBindRemove: Removing bind from ActorID={targetPlayer.ActorID}");

                // Send bind removal state to client via network
                PriroTiaNetworkHandler.SendBindStateToPlayer(targetPlayer.ActorID, true, logger);
                // The network notification is used directly, unlike other removals, so the hide
                // request goes out even when the target is the local player.
                PriroTiaNetworkHandler.SendEffectNotificationToPlayer(targetPlayer.ActorID, "Bind", 0f, true, logger);

                return EffectResponse.Success(request.ID);
            }
            catch (Exception ex)
            {
                logger?.Error($"ExecuteBindRemove error: {ex}");
                return EffectResponse.Failure(request.ID);
            }
        }

        /// <summary>
        /// Executes giant effect: Makes target player twice as large using Transform.localScale.
        /// Stores original scale for restoration on effect removal.
        /// Network synchronization ensures all players see the scale change.
        /// </summary>
        public static EffectResponse ExecuteGiant(
            EffectRequest request,
            ManualLogSource? logger)
        {
            // 2x scale for 10 s. The duration only drives the notification; the caller issues the
            // removal.
            return ExecuteScaleChange(request, 2.0f, "Giant", 10f, logger);
        }

        /// <summary>
        /// Executes small effect: Makes target player significantly smaller using Transform.localScale.
        /// Stores original scale for restoration on effect removal.
        /// Network synchronization ensures all players see the scale change.
        /// </summary>
        public static EffectResponse ExecuteSmall(
            EffectRequest request,
            ManualLogSource? logger)
        {
            return ExecuteScaleChange(request, 0.5f, "Small", 10f, logger);
        }

        /// <summary>
        /// Executes scale change effect (giant/small) with network synchronization.
        /// </summary>
        /// <param name="request">Effect request containing StreamID, TargetClientID, and Code</param>
        /// <param name="scaleMultiplier">Scale multiplier (2.0f for giant, 0.5f for small)</param>
        /// <param name="effectName">Effect name for notifications and logging</param>
        /// <param name="durationSeconds">Effect duration for notifications</param>
        /// <param name="logger">Logger instance for error reporting</param>
        /// <returns>EffectResponse indicating success, failure, or retry</returns>
        private static EffectResponse ExecuteScaleChange(
            EffectRequest request,
            float scaleMultiplier,
            string effectName,
            float durationSeconds,
            ManualLogSource? logger)
        {
            try
            {
                var targetPlayer = GameHelpers.GetTargetPlayer(request, out bool wasVoiceUIDProvided, logger);
                if (targetPlayer == null)
                {
                    return HandleMissingTargetPlayer(request, wasVoiceUIDProvided, logger, "Target player not found.");
                }

                // Check if player is dead - wait for respawn
                if (targetPlayer.dead)
                {
                    return EffectResponse.Retry(request.ID); // Wait for player to respawn
                }

                int targetActorID = targetPlayer.ActorID;

                // Get current scale from transform
                Vector3 currentScale = targetPlayer.transform.localScale;

                // Apply scale change
                targetPlayer.transform.localScale = currentScale * scaleMultiplier;

                // Store original scale in network handler
                PriroTiaNetworkHandler.StoreOriginalScaleForActor(targetActorID, currentScale);

                // Send scale change to all players for network sync
                PriroTiaNetworkHandler.SendScaleChangeToAllPlayers(targetActorID, scaleMultiplier, false, logger);

                // Display effect notification
                PriroTiaNetworkHandler.SendEffectNotificationToPlayer(targetActorID, effectName, durationSeconds, false, logger);

                logger?.Msg($"{effectName}: Made player (ActorID={targetActorID}) scale {scaleMultiplier}x for {durationSeconds}s");

                return EffectResponse.Success(request.ID);
            }
            catch (Exception ex)
            {
                logger?.Error($"ExecuteScaleChange ({effectName}) error: {ex}");
                return EffectResponse.Failure(request.ID);
            }
        }

        /// <summary>
        /// Executes giant remove effect: Restores player's scale to normal and syncs with all players.
        /// </summary>
        public static EffectResponse ExecuteGiantRemove(
            EffectRequest request,
            ManualLogSource? logger)
        {
            return ExecuteScaleChangeRemove(request, "Giant", logger);
        }

        /// <summary>
        /// Executes small remove effect: Restores player's scale to normal and syncs with all players.
        /// </summary>
        public static EffectResponse ExecuteSmallRemove(
            EffectRequest request,
            ManualLogSource? logger)
        {
            return ExecuteScaleChangeRemove(request, "Small", logger);
        }

        /// <summary>
        /// Executes scale change removal with network synchronization.
        /// </summary>
        private static EffectResponse ExecuteScaleChangeRemove(
            EffectRequest request,
            string effectName,
            ManualLogSource? logger)
        {
            try
            {
                var targetPlayer = GameHelpers.GetTargetPlayer(request, out bool wasVoiceUIDProvided, logger);
                if (targetPlayer == null)
                {
                    return HandleMissingTargetPlayer(request, wasVoiceUIDProvided, logger, "Target player not found.");
                }

                int targetActorID = targetPlayer.ActorID;

                // Restore original scale on transform
                if (PriroTiaNetworkHandler.TryGetStoredOriginalScale(targetActorID, out Vector3 restoredScale))
                {
                    targetPlayer.transform.localScale = restoredScale;
                }
                else
                {
                    // Fallback to normal (1.0, 1.0, 1.0) if no original scale stored
                    targetPlayer.transform.localScale = Vector3.one;
                }

                // Clear stored original scale
                PriroTiaNetworkHandler.ClearStoredOriginalScale(targetActorID);

                // Send scale restore to all players for network sync
                PriroTiaNetworkHandler.SendScaleChangeToAllPlayers(targetActorID, 0f, true, logger);

                // Send removal notification
                PriroTiaNetworkHandler.SendEffectNotificationToPlayer(targetActorID, effectName, 0f, true, logger);

                logger?.Msg($"{effectName}: Removed scale effect from player (ActorID={targetActorID})");

                return EffectResponse.Success(request.ID);
            }
            catch (Exception ex)
            {
                logger?.Error($"ExecuteScaleChangeRemove ({effectName}) error: {ex}");
                return EffectResponse.Failure(request.ID);
            }
        }

        /// <summary>
        /// Executes pollution natural recovery effect (host only): Recovers pollution for all members in the room.
        /// Uses VRoomMyRoom.RecoverAllMemberConta().
        /// </summary>
        /// <param name="request">Effect request</param>
        /// <param name="logger">Logger instance for error reporting</param>
        /// <returns>EffectResponse indicating success or failure</returns>
        public static EffectResponse ExecutePollutionNaturalRecovery(
            EffectRequest request,
            ManualLogSource? logger)
        {
            try
            {
                // Check if we're the host
                if (!GameHelpers.IsHost())
                {
                    return EffectResponse.Retry(request.ID); // Not host, wait for host to execute
                }

                var room = GameHelpers.GetCurrentRoom();
                if (room == null)
                {
                    return EffectResponse.Failure(request.ID, "Not in a room.");
                }

                // Call RecoverAllMemberConta()
                var method = room.GetType().GetMethod("RecoverAllMemberConta", BindingFlags.Public | BindingFlags.Instance);
                if (method == null)
                {
                    return EffectResponse.Failure(request.ID, "RecoverAllMemberConta not found.");
                }

                method.Invoke(room, null);
                logger?.Msg($"ExecutePollutionNaturalRecovery: Recovered pollution for all in room");
                
                // The notification goes to the local player, since the effect affects everyone in
                // the room.
                ShowEffectNotificationToTarget(GameHelpers.GetLocalPlayer(), "Pollution Recovery", 0f, false, logger);
                return EffectResponse.Success(request.ID);
            }
            catch (Exception ex)
            {
                logger?.Error($"ExecutePollutionNaturalRecovery error: {ex}");
                return EffectResponse.Failure(request.ID);
            }
        }

        /// <summary>
        /// Executes HP natural recovery effect: Restores target's HP to maximum.
        /// Supports TargetPlayerID parameter to target specific player, otherwise defaults to requester.
        /// </summary>
        public static EffectResponse ExecuteHpNaturalRecovery(
            EffectRequest request,
            ManualLogSource? logger)
        {
            try
            {
                var targetPlayer = GameHelpers.GetTargetPlayer(request, out bool wasVoiceUIDProvided, logger);
                if (targetPlayer == null)
                {
                    // As with the stamina effects, a missing requester retries and a missing named
                    // target fails.
                    return wasVoiceUIDProvided
                        ? HandleMissingTargetPlayer(request, wasVoiceUIDProvided, logger)
                        : EffectResponse.Retry(request.ID); // Wait for requester to spawn
                }

                // Check if player is dead - wait for respawn
                if (targetPlayer.dead)
                {
                    return EffectResponse.Retry(request.ID); // Wait for player to respawn
                }

                // Get max HP from target player's netSyncActorData
                long maxHP = targetPlayer.netSyncActorData.maxHP;
                long currentHP = targetPlayer.netSyncActorData.hp;
                
                // Check if player is already at full HP
                if (currentHP >= maxHP)
                {
                    logger?.Msg($"ExecuteHpNaturalRecovery: Target is already at full HP");
                    return EffectResponse.Failure(request.ID, "Player is at full health");
                }
                
                // Try using VActor.StatControlUnit.InstantChargeHP() for proper NetLib integration
                VActor? vActor = GameHelpers.GetVActor(targetPlayer) as VActor;
                if (vActor != null && vActor.StatControlUnit != null)
                {
                    // maxHP is passed as the charge amount with the flag set to true, relying on
                    // the controller to bring HP to max.
                    vActor.StatControlUnit.InstantChargeHP(
                        maxHP, 
                        true);
                    
                    logger?.Msg($"ExecuteHpNaturalRecovery: Full HP restored for ActorID={targetPlayer.ActorID}");
                    ShowEffectNotificationToTarget(targetPlayer, "Full Heal", 0f, false, logger);
                    return EffectResponse.Success(request.ID);
                }
                else
                {
                    // Fallback to manual HP update
                    targetPlayer.UpdateHp(maxHP, maxHP);
                    logger?.Msg($"ExecuteHpNaturalRecovery: Full HP restored for ActorID={targetPlayer.ActorID}");
                    ShowEffectNotificationToTarget(targetPlayer, "Full Heal", 0f, false, logger);
                    return EffectResponse.Success(request.ID);
                }
            }
            catch (Exception ex)
            {
                logger?.Error($"ExecuteHpNaturalRecovery error: {ex}");
                return EffectResponse.Failure(request.ID);
            }
        }

        /// <summary>
        /// Executes freeze monster AI effect (host only): Enables or disables AI for all monsters in the room.
        /// Uses VRoom.EnableAIControl() to control monster AI.
        /// </summary>
        public static EffectResponse ExecuteFreezeMonsterAI(
            EffectRequest request,
            bool enableAI,
            ManualLogSource? logger)
        {
            try
            {
                // Check if we're the host
                if (!GameHelpers.IsHost())
                {
                    return EffectResponse.Retry(request.ID); // Not host, wait for host to execute
                }

                var room = GameHelpers.GetCurrentRoom();
                if (room == null)
                {
                    return EffectResponse.Failure(request.ID, "Not in a room.");
                }

                // Call EnableAIControl() to control AI state
                var method = room.GetType().GetMethod("EnableAIControl", BindingFlags.Public | BindingFlags.Instance);
                if (method == null)
                {
                    return EffectResponse.Failure(request.ID, "EnableAIControl not found.");
                }

                method.Invoke(room, new object[] { enableAI });
                
                // The same method both freezes and unfreezes. Only the freeze shows the 10 s
                // notification.
                string stateText = enableAI ? "enabled" : "disabled";
                logger?.Msg($"ExecuteFreezeMonsterAI: AI {stateText}");
                
                // Show notification (only when disabling, re-enabling is part of removal)
                if (!enableAI)
                {
                    ShowEffectNotificationToTarget(GameHelpers.GetLocalPlayer(), "Freeze Monster AI", 10f, false, logger);
                }

                return EffectResponse.Success(request.ID);
            }
            catch (Exception ex)
            {
                logger?.Error($"ExecuteFreezeMonsterAI error: {ex}");
                return EffectResponse.Failure(request.ID);
            }
        }

        /// <summary>
        /// Executes freeze monster AI unfreeze (host only): Re-enables AI for all monsters in the room.
        /// Called when CC effect stack empties to properly unfreeze monsters.
        /// </summary>
        public static void ExecuteFreezeMonsterAIUnfreeze(ManualLogSource? logger)
        {
            // This has the same host-only logic as ExecuteFreezeMonsterAI but returns nothing. It
            // is used when no request exists to answer, so every failure is silent.
            try
            {
                // Check if we're the host
                if (!GameHelpers.IsHost())
                {
                    return;
                }

                var room = GameHelpers.GetCurrentRoom();
                if (room == null)
                {
                    return;
                }

                // Call EnableAIControl(true) to re-enable AI
                var method = room.GetType().GetMethod("EnableAIControl", BindingFlags.Public | BindingFlags.Instance);
                // A missing method is ignored rather than logged.
                method?.Invoke(room, new object[] { true });
                
                logger?.Msg($"ExecuteFreezeMonsterAIUnfreeze: AI re-enabled");
            }
            catch (Exception ex)
            {
                logger?.Error($"ExecuteFreezeMonsterAIUnfreeze error: {ex}");
            }
        }

        /// <summary>
        /// Executes add pollution effect (host only): Adds the given amount of pollution to the requester.
        /// </summary>
        public static EffectResponse ExecuteAddPollution(
            EffectRequest request,
            int amount,
            ManualLogSource? logger)
        {
            try
            {
                // Only host should run this as it's an additive effect
                if (!GameHelpers.IsHost())
                {
                    return EffectResponse.Retry(request.ID);
                }

                // Get the requester player
                var targetPlayer = GameHelpers.GetRequesterPlayer(request, logger);
                if (targetPlayer == null)
                {
                    return EffectResponse.Retry(request.ID);
                }

                VActor? vActor = GameHelpers.GetVActor(targetPlayer) as VActor;
                if (vActor?.StatControlUnit == null)
                {
                    return EffectResponse.Failure(request.ID, "StatControlUnit null.");
                }

                // Add pollution
                vActor.StatControlUnit.IncreaseConta(amount);
                
                // Update NetSync
                long currentConta = vActor.StatControlUnit.GetCurrentConta();
                // If the synced data is missing, max falls back to the new current value, so the
                // update still carries a consistent pair.
                long maxConta = targetPlayer.netSyncActorData?.maxConta ?? currentConta;
                targetPlayer.UpdateConta(currentConta, maxConta);

                logger?.Msg($"ExecuteAddPollution: Added {amount} pollution to ActorID={targetPlayer.ActorID}");
                ShowEffectNotificationToTarget(targetPlayer, "Add Pollution", 0f, false, logger);
                return EffectResponse.Success(request.ID);
            }
            catch (Exception ex)
            {
                logger?.Error($"ExecuteAddPollution error: {ex}");
                return EffectResponse.Failure(request.ID);
            }
        }

        /// <summary>
        /// Executes adjust dungeon duration effect (host only): Calls VRoom.OverwriteEndTime(long) with plusSeconds in milliseconds.
        /// </summary>
        public static EffectResponse ExecuteAdjustDungeonDuration(
            EffectRequest request,
            long plusSeconds,
            ManualLogSource? logger)
        {
            try
            {
                if (!GameHelpers.IsHost())
                {
                    return EffectResponse.Retry(request.ID);
                }

                var room = GameHelpers.GetCurrentRoom();
                if (room == null)
                {
                    return EffectResponse.Failure(request.ID, "Not in a room.");
                }

                var methodInfo = room.GetType().GetMethod("OverwriteEndTime", BindingFlags.Public | BindingFlags.Instance);
                if (methodInfo == null)
                {
                    return EffectResponse.Failure(request.ID, "OverwriteEndTime not found.");
                }

                // Seconds are converted to milliseconds. Example: 30 gives 30000. A negative value
                // shortens the time by the same rule.
                long plusMs = plusSeconds * 1000;
                methodInfo.Invoke(room, new object[] { plusMs });
                logger?.Msg($"ExecuteAdjustDungeonDuration: Added {plusSeconds}s to dungeon end time");
                ShowEffectNotificationToTarget(GameHelpers.GetLocalPlayer(), "Adjust Dungeon Duration", 0f, false, logger);
                return EffectResponse.Success(request.ID);
            }
            catch (Exception ex)
            {
                logger?.Error($"ExecuteAdjustDungeonDuration error: {ex}");
                return EffectResponse.Failure(request.ID);
            }
        }

        /// <summary>
        /// Executes reset dungeon elapsed time effect: Sets elapsed/current dungeon time to 0 (host only).
        /// Uses reflection to find VRoom elapsed time properties and set to 0.
        /// </summary>
        public static EffectResponse ExecuteResetDungeonElapsedTime(
            EffectRequest request,
            ManualLogSource? logger)
        {
            try
            {
                if (!GameHelpers.IsHost())
                {
                    return EffectResponse.Retry(request.ID);
                }

                var room = GameHelpers.GetCurrentRoom();
                if (room == null)
                {
                    return EffectResponse.Failure(request.ID, "Not in a room.");
                }

                // Use ResetCurrentTime() to properly reset the dungeon clock
                var method = room.GetType().GetMethod("ResetCurrentTime", BindingFlags.Public | BindingFlags.Instance);
                if (method == null)
                {
                    return EffectResponse.Failure(request.ID, "ResetCurrentTime not found.");
                }

                // ResetCurrentTime runs first. The member writes below are an extra step on top of
                // it.
                method.Invoke(room, null);
                
                // Also try to force-set the first matching time member directly
                var type = room.GetType();
                // These are tried in order by name. Only numeric members receive a zero of their
                // own type, because SetValue with a mismatched boxed type would throw.
                var possibleProps = new[] { "ElapsedTime", "CurrentTime", "ElapsedTimeMs", "CurrentTimeMs", "Time", "DungeonElapsedTime" };
                foreach (var propName in possibleProps)
                {
                    var prop = type.GetProperty(propName, BindingFlags.Public | BindingFlags.Instance);
                    if (prop != null && prop.CanWrite)
                    {
                        var ptype = prop.PropertyType;
                        if (ptype == typeof(long) || ptype == typeof(int) || ptype == typeof(float) || ptype == typeof(double))
                        {
                            object zero = ptype == typeof(float) ? 0f : (ptype == typeof(double) ? 0d : (ptype == typeof(int) ? 0 : 0L));
                            // The loop stops after the first writable numeric member, whether or
                            // not the write succeeded. Later names are never touched once one
                            // matches.
                            try { prop.SetValue(room, zero); break; } catch { break; }
                        }
                    }
                    // For each name, a field is tried only when no writable numeric property of
                    // that name ended the loop.
                    var field = type.GetField(propName, BindingFlags.Public | BindingFlags.Instance);
                    if (field != null)
                    {
                        var ftype = field.FieldType;
                        if (ftype == typeof(long) || ftype == typeof(int) || ftype == typeof(float) || ftype == typeof(double))
                        {
                            object zero = ftype == typeof(float) ? 0f : (ftype == typeof(double) ? 0d : (ftype == typeof(int) ? 0 : 0L));
                            try { field.SetValue(room, zero); break; } catch { break; }
                        }
                    }
                }

                logger?.Msg("ExecuteResetDungeonElapsedTime: Dungeon time reset");
                ShowEffectNotificationToTarget(GameHelpers.GetLocalPlayer(), "Reset Dungeon Time", 0f, false, logger);
                return EffectResponse.Success(request.ID);
            }
            catch (Exception ex)
            {
                logger?.Error($"ExecuteResetDungeonElapsedTime error: {ex}");
                return EffectResponse.Failure(request.ID);
            }
        }

        /// <summary>
        /// Helper method to display effect notification on target player's screen.
        /// Handles both local player (direct call) and remote players (network call).
        /// </summary>
        /// <param name="targetPlayer">The player to show the notification on</param>
        /// <param name="effectName">Name of the effect to display</param>
        /// <param name="durationSeconds">Duration of the effect in seconds</param>
        /// <param name="isRemoval">Whether this is for effect removal (hides notification)</param>
        /// <param name="logger">Logger instance for error reporting</param>
        private static void ShowEffectNotificationToTarget(
            ProtoActor targetPlayer,
            string effectName,
            float durationSeconds,
            bool isRemoval,
            ManualLogSource? logger)
        {
            // This accepts null because some callers pass GetLocalPlayer() directly, which can be
            // null.
            if (targetPlayer == null)
            {
                return;
            }

            var localPlayer = GameHelpers.GetLocalPlayer();
            // The target is compared by ActorID because the local check decides between calling
            // the UI directly and sending a network message for a remote player.
            if (localPlayer != null && localPlayer.ActorID == targetPlayer.ActorID)
            {
                // Target is local player - call directly
                if (isRemoval)
                {
                    EffectUIManager.RemoveEffect(effectName, logger);
                }
                else if (durationSeconds > 0)
                {
                    EffectUIManager.ShowEffectNotification(effectName, durationSeconds, logger);
                }
                else
                {
                    EffectUIManager.ShowInstantNotification(effectName, logger);
                }
            }
            else
            {
                // Target is remote player - use network
                PriroTiaNetworkHandler.SendEffectNotificationToPlayer(
                    targetPlayer.ActorID,
                    effectName,
                    durationSeconds,
                    isRemoval,
                    logger);
            }
        }

        /// <summary>
        /// Extracts item ID from effect code (e.g., "give_item_123" -> 123).
        /// </summary>
        private static int? ExtractItemIdFromEffectCode(string? effectCode)
        {
            if (string.IsNullOrEmpty(effectCode))
            {
                return null;
            }

            // Split by '_' and check if last part is a number
            var parts = effectCode.Split('_');
            if (parts.Length < 2)
            {
                return null;
            }

            if (int.TryParse(parts[parts.Length - 1], out int itemId))
            {
                return itemId;
            }

            return null;
        }

        /// <summary>
        /// Attempts to spawn an item in front of the player.
        /// Returns success/failure response based on spawn outcome.
        /// </summary>
        private static EffectResponse SpawnItem(
            int itemId,
            IVroom room,
            VActor vActor,
            ProtoActor protoActor,
            uint requestId,
            ManualLogSource? logger)
        {
            try
            {
                // Validate item ID exists
                var dataManager = GameHelpers.GetDataManager();
                if (dataManager == null)
                {
                    return EffectResponse.Failure(requestId);
                }

                // Get ExcelDataManager
                var excelDataManagerProperty = dataManager.GetType().GetProperty("ExcelDataManager", BindingFlags.Public | BindingFlags.Instance);
                if (excelDataManagerProperty == null)
                {
                    return EffectResponse.Failure(requestId);
                }

                var excelDataManager = excelDataManagerProperty.GetValue(dataManager);
                if (excelDataManager == null)
                {
                    return EffectResponse.Failure(requestId);
                }

                // Get item info to validate item exists
                var getItemInfoMethod = excelDataManager.GetType().GetMethod("GetItemInfo", BindingFlags.Public | BindingFlags.Instance);
                if (getItemInfoMethod == null)
                {
                    return EffectResponse.Failure(requestId);
                }

                // The item must exist in the data tables before an element is created, so unknown
                // ids fail without touching the room.
                var itemInfo = getItemInfoMethod.Invoke(excelDataManager, new object[] { itemId });
                if (itemInfo == null)
                {
                    return EffectResponse.Failure(requestId);
                }

                // Create ItemElement
                var itemElement = room.GetNewItemElement(
                    itemId,
                    false,  // isExclusiveItem
                    1,
                    0,
                    0,
                    0);

                if (itemElement == null)
                {
                    return EffectResponse.Failure(requestId);
                }

                // Get player's current position for spawn location
                Vector3 playerPosition = GameHelpers.GetCurrentPosition(protoActor);
                Transform playerTransform = protoActor.transform;
                bool isIndoor = GameHelpers.IsIndoor(protoActor);
                
                // Calculate spawn position in front of player
                Vector3 playerForward = playerTransform.forward;
                Vector3 playerRight = playerTransform.right;
                
                // Spawn 2 meters in front, with a random lateral offset, on the player's height
                Vector3 spawnOffset = playerForward * 2f + playerRight * UnityEngine.Random.Range(-1.0f, 1.0f);
                spawnOffset.y = 0f;
                
                Vector3 spawnPosition3D = playerPosition + spawnOffset;
                
                // Use room's FindNearestPoly to get proper position on navigation mesh
                float searchExtents = 1.5f;
                Vector3 correctedSpawnPosition;
                var findNearestPolyMethod = typeof(IVroom).GetMethod("FindNearestPoly", BindingFlags.Public | BindingFlags.Instance);
                if (findNearestPolyMethod != null)
                {
                    // Same out-parameter pattern as the monster spawn: the snapped point comes
                    // back in the argument array at index 1.
                    object[] findPolyParams = new object[] { spawnPosition3D, Vector3.zero, searchExtents };
                    bool foundPoly = (bool)findNearestPolyMethod.Invoke(room, findPolyParams);
                    correctedSpawnPosition = foundPoly ? (Vector3)findPolyParams[1] : spawnPosition3D;
                }
                else
                {
                    // Fallback if FindNearestPoly not available: use calculated position
                    correctedSpawnPosition = spawnPosition3D;
                }
                
                // Create spawn position data with corrected position and a random facing
                ReluProtocol.PosWithRot serverSpawnDirectData = new ReluProtocol.PosWithRot
                {
                    pos = correctedSpawnPosition,
                    rot = new Vector3(0f, UnityEngine.Random.Range(0f, 360f), 0f)
                };
                
                long result = GameHelpers.SpawnLootingObjectCompat(
                    room,
                    itemElement,
                    serverSpawnDirectData,
                    isIndoor,
                    (ReluProtocol.Enum.ReasonOfSpawn)8,
                    0,
                    0,
                    0L,
                    false);

                // The compat spawn returns 0 on failure. Any other value counts as a spawned item.
                if (result == 0)
                {
                    // 0 = spawn failed
                    return EffectResponse.Failure(requestId);
                }

                // Success: item spawned
                return EffectResponse.Success(requestId);
            }
            catch (Exception ex)
            {
                logger?.Error($"SpawnItem error: {ex}");
                return EffectResponse.Failure(requestId);
            }
        }

        /// <summary>
        /// Selects a random monster from the available monster list.
        /// Returns null if no monsters are available.
        /// </summary>
        private static int? SelectRandomMonster(
            object excelDataManager,
            ManualLogSource? logger)
        {
            try
            {
                // Get MonsterInfoDict property
                var monsterInfoDictProperty = excelDataManager.GetType().GetProperty("MonsterInfoDict", BindingFlags.Public | BindingFlags.Instance);
                if (monsterInfoDictProperty == null)
                {
                    return (int?)null;
                }

                var monsterInfoDict = monsterInfoDictProperty.GetValue(excelDataManager);
                if (monsterInfoDict == null)
                {
                    return (int?)null;
                }

                // Get Keys property
                var keysProperty = monsterInfoDict.GetType().GetProperty("Keys", BindingFlags.Public | BindingFlags.Instance);
                if (keysProperty == null)
                {
                    return (int?)null;
                }

                var keys = keysProperty.GetValue(monsterInfoDict);
                if (keys == null)
                {
                    return (int?)null;
                }

                // Convert to List<int>
                var toListMethod = typeof(System.Linq.Enumerable).GetMethod("ToList", BindingFlags.Public | BindingFlags.Static);
                if (toListMethod == null)
                {
                    return (int?)null;
                }

                var genericToList = toListMethod.MakeGenericMethod(typeof(int));
                var monsterIdsList = genericToList.Invoke(null, new object[] { keys });
                
                if (monsterIdsList == null)
                {
                    return (int?)null;
                }

                // Get Count property
                var countProperty = monsterIdsList.GetType().GetProperty("Count", BindingFlags.Public | BindingFlags.Instance);
                if (countProperty == null)
                {
                    return (int?)null;
                }

                int count = (int)countProperty.GetValue(monsterIdsList)!;
                if (count == 0)
                {
                    return (int?)null;
                }

                // Get indexer getter
                MethodInfo? getItemMethod = monsterIdsList.GetType().GetMethod("get_Item", BindingFlags.Public | BindingFlags.Instance);
                if (getItemMethod == null)
                {
                    return (int?)null;
                }

                // Select random index
                int randomIndex = UnityEngine.Random.Range(0, count);
                int selectedMonsterId = (int)getItemMethod.Invoke(monsterIdsList, new object[] { randomIndex })!;

                return selectedMonsterId;
            }
            catch (Exception ex)
            {
                logger?.Error($"SelectRandomMonster error: {ex}");
                return (int?)null;
            }
        }
    }
}
