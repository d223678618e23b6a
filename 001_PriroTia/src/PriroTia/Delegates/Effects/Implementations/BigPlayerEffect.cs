using System;
using System.Threading.Tasks;
using ConnectorLib.JSON;
using Photon.Pun;
using UnityEngine;

namespace PriroTia.Delegates.Effects.Implementations
{
    [Effect(new[] { "big_player" }, 0f, true)]
    public class BigPlayerEffect : Effect
    {
        public BigPlayerEffect(PriroTiaMod mod, NetworkClient client) : base(mod, client)
        {
        }

        // Static, so only one enlargement runs at a time across all instances; a second request
        // gets Retry.
        private static bool _active = false;
        private static Vector3 _originalScale = Vector3.one;

        public override EffectResponse Start(EffectRequest request)
        {
            if (_active)
            {
                return EffectResponse.Retry(request.ID);
            }
            
            Character localCharacter = Character.localCharacter;
            if (localCharacter == null || localCharacter.data.dead || localCharacter.data.fullyPassedOut)
            {
                return EffectResponse.Failure(request.ID, StandardErrors.Busy);
            }

            Transform transform = localCharacter.transform;
            if (transform == null)
            {
                return EffectResponse.Failure(request.ID, "Character transform not found");
            }
            
            _active = true;
            // The current scale is saved before scaling, so the reset restores it. For example, 1
            // becomes 1.4 and goes back to 1.
            _originalScale = transform.localScale;
            transform.localScale = _originalScale * 1.4f;
            
            // Reset size after delay
            ResetSizeAfterDelay(transform, request);
            
            return EffectResponse.Success(request.ID);
        }
        
        private async Task ResetSizeAfterDelay(Transform transform, EffectRequest request)
        {
            // The duration is used as milliseconds. The checked cast throws if it exceeds the int
            // range, and then the scale and the active flag are not reset.
            await Task.Delay(checked((int)(request.duration ?? 0)));
            transform.localScale = _originalScale;
            _active = false;
        }
    }
}
