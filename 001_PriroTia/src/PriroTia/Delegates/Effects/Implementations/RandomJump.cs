using System;
using ConnectorLib.JSON;
using PriroTia.Network;
using Mimic.Actors;
using UnityEngine;

namespace PriroTia.Delegates.Effects.Implementations
{
    /// <summary>
    /// Ten seconds, matching the log text and the notification duration in Start.
    /// </summary>
    [EffectAttribute("randomJump", 10f)]
    public class RandomJump : Effect
    {
        /// <summary>
        /// Absolute Time.time at which the next jump fires, not a countdown.
        /// </summary>
        private float _nextJumpTime = 0f;
        /// <summary>
        /// With 0.5 to 2 seconds between jumps, a 10 second run gives roughly 5 to 20 jumps.
        /// </summary>
        private const float JUMP_INTERVAL_MIN = 0.5f; // Minimum time between jumps
        private const float JUMP_INTERVAL_MAX = 2f; // Maximum time between jumps
        
        public RandomJump(PriroTiaMod mod, NetworkClient client) : base(mod, client)
        {
        }

        /// <summary>
        /// The first jump is scheduled 0.5 to 2 seconds after Start, not fired at once.
        /// </summary>
        public override EffectResponse Start(EffectRequest request)
        {
            // CRITICAL: Validate player exists and is alive
            ProtoActor localPlayer = GameHelpers.GetLocalPlayer();
            if (localPlayer == null || localPlayer.dead)
            {
                return EffectResponse.Retry(request.ID);
            }

            // Set initial next jump time
            _nextJumpTime = Time.time + UnityEngine.Random.Range(JUMP_INTERVAL_MIN, JUMP_INTERVAL_MAX);

            Mod.Logger.Msg("RandomJump: Activated - player will jump randomly for 10 seconds");
            EffectUIManager.ShowEffectNotification("Random Jump", 10f, Mod.Logger);
            return EffectResponse.Success(request.ID);
        }

        /// <summary>
        /// Returning null keeps the effect running. A missing or dead player skips the tick without
        /// rescheduling, so an overdue jump fires on the first tick the player is back.
        /// </summary>
        public override EffectResponse Tick(EffectRequest request)
        {
            ProtoActor localPlayer = GameHelpers.GetLocalPlayer();
            if (localPlayer == null || localPlayer.dead)
            {
                return null;
            }

            // Check if it's time to jump again
            if (Time.time >= _nextJumpTime)
            {
                // The next time is set only at the end of this block, so if reflection throws, a
                // jump is retried on every tick until one succeeds.
                try
                {
                    // Try to access the fakeJumper field and trigger it
                    var fakeJumperField = localPlayer.GetType().GetField("fakeJumper", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                    // fakeJumper is a private field, looked up on the runtime type of the player.
                    if (fakeJumperField != null)
                    {
                        var fakeJumperObj = fakeJumperField.GetValue(localPlayer);
                        if (fakeJumperObj != null)
                        {
                            var fakeJumper = fakeJumperObj as ProtoActor.FakeJumper;
                            if (fakeJumper != null)
                            {
                                // Try to call SendStartJump method (private method in ProtoActor.FakeJumper)
                                var sendStartJumpMethod = typeof(ProtoActor.FakeJumper).GetMethod("SendStartJump", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
                                // SendStartJump is preferred. OnJumpSig with a JumpSig carrying
                                // the player's ActorID is the fallback.
                                if (sendStartJumpMethod != null)
                                {
                                    sendStartJumpMethod.Invoke(fakeJumper, null);
                                }
                                else
                                {
                                    // Alternative: Try to trigger through OnJumpSig
                                    var onJumpSigMethod = typeof(ProtoActor.FakeJumper).GetMethod("OnJumpSig", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);
                                    if (onJumpSigMethod != null)
                                    {
                                        // Create a JumpSig instance
                                        var jumpSigType = System.Type.GetType("JumpSig, Assembly-CSharp");
                                        // If JumpSig or its actorID property is not found, no jump
                                        // happens, but the next time is still rescheduled.
                                        if (jumpSigType != null)
                                        {
                                            var jumpSig = Activator.CreateInstance(jumpSigType);
                                            // Set actorID property
                                            var actorIDProp = jumpSigType.GetProperty("actorID", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);
                                            if (actorIDProp != null)
                                            {
                                                actorIDProp.SetValue(jumpSig, localPlayer.ActorID);
                                                onJumpSigMethod.Invoke(fakeJumper, new[] { jumpSig });
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // This is logged once per interval for as long as the effect runs.
                        Mod.Logger.Error("RandomJump: fakeJumper field not found");
                    }

                    // Set next jump time with random interval
                    _nextJumpTime = Time.time + UnityEngine.Random.Range(JUMP_INTERVAL_MIN, JUMP_INTERVAL_MAX);
                }
                catch (Exception ex)
                {
                    Mod.Logger.Error($"RandomJump Tick error: {ex}");
                }
            }

            return null; // Continue effect
        }

        public override EffectResponse Stop(EffectRequest request)
        {
            Mod.Logger.Msg("RandomJump: Deactivated");
            EffectUIManager.RemoveEffect("Random Jump", Mod.Logger);
            return EffectResponse.Finished(request.ID);
        }
    }
}
