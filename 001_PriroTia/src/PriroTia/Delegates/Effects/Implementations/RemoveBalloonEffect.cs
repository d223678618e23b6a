using ConnectorLib.JSON;
using PriroTia.Common;
using System;
using System.Reflection;
using System.Collections.Generic;
using UnityEngine;

namespace PriroTia.Delegates.Effects.Implementations
{
    /// <summary>
    /// Registered under the single code "remove_balloon". The 0 and false are passed to the
    /// attribute as they are.
    /// </summary>
    [Effect(new[] { "remove_balloon" }, 0, false)]
    public class RemoveBalloonEffect : Effect
    {
        public RemoveBalloonEffect(PriroTiaMod mod, NetworkClient client)
            : base(mod, client) { }

        // Pops at most one balloon per request. It fails with no side effect when the local
        // character is missing, dead or fully passed out, or has no tied balloons.
        public override EffectResponse Start(EffectRequest request)
        {
            var character = Character.localCharacter;
            if (character == null || character.data.dead || character.data.fullyPassedOut)
            {
                return EffectResponse.Failure(request.ID, StandardErrors.DoesNotExist);
            }

            CharacterBalloons balloonsComponent = character.GetComponent<CharacterBalloons>();
            if (balloonsComponent == null)
            {
                // Use reflection to access balloons field
                var balloonsField = character.GetType().GetField("balloons", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
                var balloons = balloonsField?.GetValue(character);
                balloonsComponent = balloons as CharacterBalloons;
                if (balloonsComponent == null)
                {
                    return EffectResponse.Failure(request.ID, "Character balloons component not found");
                }
            }

            // Pop the first tied balloon
            try
            {
                // The list is read by reflection. If the game renames the field, this reports
                // "TiedBalloons field not found" instead of throwing.
                var tiedBalloonsField = balloonsComponent?.GetType().GetField("tiedBalloons", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
                if (tiedBalloonsField != null)
                {
                    var tiedBalloons = tiedBalloonsField.GetValue(balloonsComponent) as List<TiedBalloon>;
                    if (tiedBalloons != null && tiedBalloons.Count > 0)
                    {
                        // Only the first entry is popped, so with three balloons tied one request
                        // leaves two.
                        tiedBalloons[0].Pop();
                        return EffectResponse.Success(request.ID);
                    }
                    return EffectResponse.Failure(request.ID, "Player doesn't have any balloons to remove");
                }
                else
                {
                    return EffectResponse.Failure(request.ID, "TiedBalloons field not found");
                }
            }
            catch (Exception ex)
            {
                // Any exception from reflection or Pop becomes a failure response, so the caller
                // never sees it thrown.
                return EffectResponse.Failure(request.ID, $"Failed to remove balloon: {ex.Message}");
            }
        }
    }
}
