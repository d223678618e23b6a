using ConnectorLib.JSON;
using PriroTia.Common;
using UnityEngine;

namespace PriroTia.Delegates.Effects.Implementations
{
    /// <summary>
    /// Registered with 20 and true. Pause, Resume and Stop below are the hooks for a timed effect.
    /// </summary>
    [Effect(new[] { "reverse_controls" }, 20, true)]
    public class ReverseControlsEffect : Effect
    {
        public ReverseControlsEffect(PriroTiaMod mod, NetworkClient client)
            : base(mod, client) { }

        // A single static flag read elsewhere to invert input. Overlapping requests share it, so
        // the first Stop or Pause clears it for all of them.
        internal static bool IsActive { get; private set; }

        public override EffectResponse Start(EffectRequest request)
        {
            var character = Character.localCharacter;
            if (character == null || character.data.dead || character.data.fullyPassedOut)
            {
                return EffectResponse.Failure(request.ID, StandardErrors.DoesNotExist);
            }

            IsActive = true;
            GameNotifications.Show("Controls inverted!");
            return EffectResponse.Success(request.ID);
        }

        // Pause and Resume only flip the flag and show no notification. Stop clears it and shows
        // one.
        public override EffectResponse Pause(EffectRequest request)
        {
            IsActive = false;
            return EffectResponse.Paused(request.ID, StandardErrors.DoesNotExist);
        }

        public override EffectResponse Resume(EffectRequest request)
        {
            IsActive = true;
            return EffectResponse.Resumed(request.ID, StandardErrors.DoesNotExist);
        }

        public override EffectResponse Stop(EffectRequest request)
        {
            IsActive = false;
            GameNotifications.Show("Controls restored.");
            return EffectResponse.Finished(request.ID, StandardErrors.DoesNotExist);
        }
    }
}
