using ConnectorLib.JSON;
using Mimic.Actors;
using UnityEngine;

namespace PriroTia.Delegates.Effects.Implementations
{
    [Effect("spin", 3f)]
    public class Spin : Effect
    {
        // Spin degrees per second
        private const float SPIN_SPEED = 360f;

        public Spin(PriroTiaMod mod, NetworkClient client) : base(mod, client)
        {
        }

        public override EffectResponse Start(EffectRequest request)
        {
            // Dynamically find the local player
            var player = GameHelpers.GetLocalPlayer();
            // With no live local player, the request asks for a retry instead of failing outright.
            if (player == null || player.dead)
            {
                return EffectResponse.Retry(request.ID);
            }

            Mod.Logger.Msg($"Spin: Activated - player will spin for 3 seconds");

            // Show UI notification for spin effect (3 second duration)
            EffectUIManager.ShowEffectNotification("Spin", 3f, Mod.Logger);

            return EffectResponse.Success(request.ID);
        }

        /// <summary>
        /// Runs every frame. At 360°/s times deltaTime, 60 fps gives about 6° per frame, so 3
        /// seconds make about three full turns.
        /// </summary>
        public override EffectResponse Tick(EffectRequest request)
        {
            // Dynamically find the local player
            var player = GameHelpers.GetLocalPlayer();
            if (player == null || player.dead)
            {
                // This returns the same null as the normal path, so only this frame's rotation is
                // skipped.
                return null; // Stop if player is gone
            }

            // Errors are caught per frame, so one failed rotation is logged and the next frame
            // tries again.
            try
            {
                // Calculate rotation amount for this frame
                float rotationAmount = SPIN_SPEED * Time.deltaTime;
                
                // Rotate the player around its local Y-axis (vertical axis)
                player.transform.Rotate(0f, rotationAmount, 0f, Space.Self);
            }
            catch (System.Exception ex)
            {
                Mod.Logger.Error($"Spin Tick error: {ex}");
            }

            return null;
        }

        /// <summary>
        /// The "Spin" key must match the one passed to ShowEffectNotification in Start.
        /// </summary>
        public override EffectResponse Stop(EffectRequest request)
        {
            Mod.Logger.Msg($"Spin: Deactivated");
            
            // Remove UI notification for spin effect
            EffectUIManager.RemoveEffect("Spin", Mod.Logger);
            
            return EffectResponse.Finished(request.ID);
        }
    }
}
