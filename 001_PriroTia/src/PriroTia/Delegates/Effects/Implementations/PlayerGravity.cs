using ConnectorLib.JSON;
using UnityEngine;
using System.Threading.Tasks;
using PriroTia.Common;

namespace PriroTia.Delegates.Effects.Implementations
{
    [Effect(new string[] { "player_gravity_floaty", "player_gravity_heavy", "player_gravity_zero", "player_gravity_superjump", "player_gravity_reverse", "player_gravity_moonjump" }, 0f, true)]
    public class PlayerGravity : Effect
    {
        private PriroTiaMod _mod;

        public PlayerGravity(PriroTiaMod mod, NetworkClient client) : base(mod, client)
        {
            _mod = mod;
        }

        // These public statics describe the running effect and are reset to their defaults when
        // the delay ends.
        public static bool IsActive = false;
        public static float JumpMultiplier = 1f;
        public static string CurrentEffect = "";

        // Being static, this flag allows only one gravity effect at a time, and further requests
        // get Retry.
        private static bool _active = false;
        // These hold the movement values from before the current effect so they can be restored.
        // Each is 1 until an effect first runs.
        private static float _jumpImpulse = 1f;
        private static float _jumpGravity = 1f;
        private static float _maxGravity = 1f;
        private static float _gravityCurveSpeed = 1f;

        public override EffectResponse Start(EffectRequest request)
        {
            if (_active)
                return EffectResponse.Retry(request.ID);

            Character localCharacter = Character.localCharacter;
            if (localCharacter == null || localCharacter.data.dead || localCharacter.data.fullyPassedOut)
                return EffectResponse.Failure(request.ID, StandardErrors.TemporarilyUnavailable);

            // For example, "player_gravity_moonjump" gives parts[2] "moonjump".
            string[] parts = request.code.Split('_');
            _mod.Logger.LogInfo($"[PlayerGravity] Request code: '{request.code}', Parts: [{string.Join(", ", parts)}]");
            
            if (parts.Length < 3)
            {
                _mod.Logger.LogWarning($"[PlayerGravity] Invalid parts length: {parts.Length}, expected 3+");
                return EffectResponse.Failure(request.ID, StandardErrors.InvalidParameter);
            }

            string effect = parts[2].ToLowerInvariant();
            _mod.Logger.LogInfo($"[PlayerGravity] Parsed effect: '{effect}'");

            CharacterMovement movement = localCharacter.GetComponent<CharacterMovement>();
            if (movement == null)
                return EffectResponse.Failure(request.ID, "CharacterMovement component not found");

            // The flag is set before any value changes. An unrecognised name keeps multiplier 1
            // and leaves movement untouched, but still blocks other requests for the full
            // duration.
            _active = true;

            // Set static fields
            IsActive = true;
            CurrentEffect = effect;
            
            float multiplier;
            switch (effect)
            {
                case "superjump":
                    multiplier = 3f; // 3x jump height
                    break;
                case "moonjump":
                    multiplier = 5f; // 5x jump height
                    break;
                case "floaty":
                    multiplier = 1.5f; // 1.5x jump height
                    break;
                case "heavy":
                    multiplier = 0.5f; // 0.5x jump height
                    break;
                case "zero":
                    multiplier = 1.2f; // 1.2x jump height (slight boost)
                    break;
                case "reverse":
                    multiplier = 2f; // 2x jump height
                    break;
                default:
                    multiplier = 1f;
                    break;
            }
            // This method only publishes JumpMultiplier and never applies it to movement itself.
            JumpMultiplier = multiplier;
            _mod.Logger.LogInfo($"[PlayerGravity] Set static fields - IsActive: {IsActive}, CurrentEffect: {CurrentEffect}, JumpMultiplier: {JumpMultiplier}x");

            // Store original values
            _jumpImpulse = movement.jumpImpulse;
            // All four values must be captured before any branch writes to them, because the
            // restore copies them back as they are.
            _jumpGravity = movement.jumpGravity;
            _maxGravity = movement.maxGravity;
            _gravityCurveSpeed = movement.gravityCurveSpeed;

            if (effect == "floaty")
            {
                // Keep original jump impulse (don't change direct jump height)
                movement.jumpImpulse = _jumpImpulse;
                
                // Remove gravity so the player floats
                movement.jumpGravity = 0f;
                movement.maxGravity = 0f;
                // This is a small positive value, not zero.
                movement.gravityCurveSpeed = 0.01f; // No acceleration
            }
            else if (effect == "heavy")
            {
                // Massively increase both jump impulse and jump gravity
                movement.jumpImpulse = 25f;
                movement.jumpGravity = 15f;
                // Heavy, zero, superjump and moonjump give maxGravity a negative value. Reverse
                // gives it a positive one and makes jumpGravity negative.
                movement.maxGravity = -50f;
                movement.gravityCurveSpeed = 1f;
            }
            else if (effect == "zero")
            {
                // Keep original jump impulse (don't change direct jump height)
                movement.jumpImpulse = _jumpImpulse;
                
                movement.jumpGravity = 2f;
                movement.maxGravity = -5f;
                movement.gravityCurveSpeed = 0.1f;
            }
            else if (effect == "reverse")
            {
                // Keep original jump impulse (don't change direct jump height)
                movement.jumpImpulse = _jumpImpulse;
                
                // Force the player upward by applying negative jump gravity (pulling them up)
                movement.jumpGravity = -2f;
                movement.maxGravity = 50f;
                movement.gravityCurveSpeed = 1f;
            }
            else if (effect == "superjump")
            {
                // Massively increase jump gravity to launch player much farther
                movement.jumpGravity = 100f;
                // Superjump and moonjump change only the two gravity values, so jumpImpulse and
                // gravityCurveSpeed keep their current values.
                movement.maxGravity = -1000f;
            }
            else if (effect == "moonjump")
            {
                // Extreme gravity for moon-like jumping (harder to jump, but much higher falls)
                movement.jumpGravity = 150f;
                movement.maxGravity = -200f;
            }

            // This is not awaited, so success is returned before the restore runs.
            ResetGravityAfterDelay(movement, request);

            return EffectResponse.Success(request.ID);
        }

        private async Task ResetGravityAfterDelay(CharacterMovement movement, EffectRequest request)
        {
            await Task.Delay((int)(request.duration ?? 0));

            // All four saved values are written back, including ones the chosen branch left
            // unchanged.
            movement.jumpImpulse = _jumpImpulse;
            movement.jumpGravity = _jumpGravity;
            movement.maxGravity = _maxGravity;
            movement.gravityCurveSpeed = _gravityCurveSpeed;

            _active = false;

            // Clear static fields
            IsActive = false;
            JumpMultiplier = 1f;
            CurrentEffect = "";
            _mod.Logger.LogInfo($"[PlayerGravity] Cleared static fields");
        }
    }
}
