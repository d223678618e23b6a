using System;
using ConnectorLib.JSON;

namespace PriroTia.Delegates.Effects
{
    /// <summary>
    /// Base for timed movement effects. Start applies the effect, Pause and Stop revert it, and
    /// Resume applies it again. Revert must cope with Apply never having run or having stopped
    /// partway, because it runs after every failed Apply and on every Pause and Stop.
    /// </summary>
    public abstract class TimedPlayerEffect : Effect
    {
        protected TimedPlayerEffect(PriroTiaMod mod, NetworkClient client) : base(mod, client)
        {
        }

        protected virtual string? Message => null;

        public override EffectResponse Start(EffectRequest request)
        {
            if (!TryGetTargets(out var player, out var movement, out var error))
            {
                return EffectResponse.Retry(request.ID, error);
            }

            if (!Apply(player, movement, out var applyError))
            {
                // Undo any partial change before reporting a retry, so a failed Apply leaves no
                // movement limit in place.
                SafeRevert();
                return EffectResponse.Retry(request.ID, applyError ?? "Unable to apply the effect right now.");
            }

            if (Message != null)
            {
                BepinControl.StatusEffectSystem.CustomUIMessage(Message);
            }

            return EffectResponse.Success(request.ID);
        }

        public override EffectResponse Pause(EffectRequest request)
        {
            SafeRevert();
            return EffectResponse.Paused(request.ID);
        }

        public override EffectResponse Resume(EffectRequest request)
        {
            // Failures here are ignored and Resumed is still reported. If the player or movement
            // is missing, the effect stays reverted until Stop.
            if (TryGetTargets(out var player, out var movement, out _) && Apply(player, movement, out _) && Message != null)
            {
                BepinControl.StatusEffectSystem.CustomUIMessage(Message);
            }

            return EffectResponse.Resumed(request.ID);
        }

        public override EffectResponse Stop(EffectRequest request)
        {
            SafeRevert();
            if (Message != null)
            {
                // An empty message clears the one shown at Start or Resume.
                BepinControl.StatusEffectSystem.CustomUIMessage("");
            }

            return EffectResponse.Finished(request.ID);
        }

        protected abstract bool Apply(Il2CppScheduleOne.PlayerScripts.Player player, Il2CppScheduleOne.PlayerScripts.PlayerMovement movement, out string? error);

        protected abstract void Revert();

        /// <summary>
        /// Revert exceptions are logged and not rethrown, so Pause and Stop always return their
        /// response.
        /// </summary>
        protected void SafeRevert()
        {
            try
            {
                Revert();
            }
            catch (Exception ex)
            {
                PriroTiaMod.Instance.Logger.Warning($"Failed to revert {GetType().Name}: {ex.Message}");
            }
        }

        private static bool TryGetTargets(out Il2CppScheduleOne.PlayerScripts.Player? player, out Il2CppScheduleOne.PlayerScripts.PlayerMovement? movement, out string? error)
        {
            player = PriroTia.Harmony.PlayerPatch.PlayerReference.Instance;
            movement = null;

            if (player == null)
            {
                error = "The player is not in the world right now.";
                return false;
            }

            var health = player.GetComponentInChildren<Il2CppScheduleOne.PlayerScripts.Health.PlayerHealth>();
            // A missing health component counts as alive. Only a health component that is found
            // and not alive blocks the effect.
            if (health != null && !health.IsAlive)
            {
                error = "Unable to do that while the player is dead.";
                return false;
            }

            movement = Il2CppScheduleOne.DevUtilities.PlayerSingleton<Il2CppScheduleOne.PlayerScripts.PlayerMovement>.Instance;
            if (movement == null)
            {
                error = "Player movement is not available right now.";
                return false;
            }

            error = null;
            return true;
        }
    }
}
