using System;
using System.Reflection;
using ConnectorLib.JSON;
using UnityEngine;

namespace PriroTia.Delegates.Effects.Implementations
{
    /// <summary>
    /// Registered under the "add_balloon" code; the boolean differs from the slip, swarm and size
    /// effects, which pass true.
    /// </summary>
    [Effect(new[] { "add_balloon" }, 0f, false)]
    public class AddBalloonEffect : Effect
    {
        public AddBalloonEffect(PriroTiaMod mod, NetworkClient client) : base(mod, client)
        {
        }

        public override EffectResponse Start(EffectRequest request)
        {
            // Get the local player character
            Character player = Character.localCharacter;
            // A missing, dead or passed-out character reports Busy rather than failing outright.
            if (player == null || player.data.dead || player.data.fullyPassedOut)
            {
                return EffectResponse.Failure(request.ID, StandardErrors.Busy);
            }

            // Use reflection to access the balloon system
            var balloons = player.GetComponent<CharacterBalloons>();
            if (balloons == null)
            {
                // Try to find balloons through reflection on the character
                var balloonsField = player.GetType().GetField("balloons", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
                var balloonsValue = balloonsField?.GetValue(player);
                balloons = balloonsValue as CharacterBalloons;
                if (balloons == null)
                {
                    return EffectResponse.Failure(request.ID, "Unable to add balloon!");
                }
            }

            // Reflection calls can throw; any exception becomes a failure response carrying its
            // message.
            try
            {
                // Call TieNewBalloon using reflection
                var tieMethod = balloons?.GetType().GetMethod("TieNewBalloon", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
                if (tieMethod != null)
                {
                    // Use random slot (0-3) for balloon placement
                    int slot = UnityEngine.Random.Range(0, 4);
                    tieMethod.Invoke(balloons, new object[] { slot });
                    
                    // Success is only reported once the tie call has returned without throwing.
                    return EffectResponse.Success(request.ID);
                }
                else
                {
                    return EffectResponse.Failure(request.ID, "Unable to add balloon!");
                }
            }
            catch (Exception ex)
            {
                return EffectResponse.Failure(request.ID, $"Failed to add balloon: {ex.Message}");
            }
        }
    }
}
