using System;
using BepinControl;
using ConnectorLib.JSON;
using static PriroTia.Harmony.PlayerPatch;
using System.Linq;
using System.Collections.Generic;
using System.Reflection;
using Il2CppScheduleOne.Audio;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.PlayerScripts;
using Il2CppScheduleOne.PlayerScripts.Health;
using Il2CppScheduleOne.Tools;
using MelonLoader;
using UnityEngine;

namespace PriroTia.Delegates.Effects.Implementations
{
    using Player = Il2CppScheduleOne.PlayerScripts.Player;
    using PlayerMovement = Il2CppScheduleOne.PlayerScripts.PlayerMovement;
    using PlayerHealth = Il2CppScheduleOne.PlayerScripts.Health.PlayerHealth;
    [EffectAttribute("noSprint", 60.0f, ["noSprint", "forceSprint"])]
    public class NoSprint : TimedPlayerEffect
    {
        public NoSprint(PriroTiaMod mod, NetworkClient client) : base(mod, client)
        {
        }

        protected override string Message => "No sprinting!";

        protected override bool Apply(Player player, PlayerMovement movement, out string error)
        {
            // Sprint is gated by several systems; ForceSprint false plus an
            // explicit sprint blocker is the belt-and-braces way to stop it.
            movement.ForceSprint = false;
            // The label must match the one removed in Revert; if the two strings differ, the
            // blocker outlives the effect.
            movement.AddSprintBlocker("PriroTia_NoSprint");
            error = null;
            return true;
        }

        protected override void Revert()
        {
            // Revert gets no player or movement argument, so it looks up the current instance and
            // does nothing when none exists.
            PlayerMovement movement = PlayerMovement.Instance;
            movement?.RemoveSprintBlocker("PriroTia_NoSprint");
        }
    }

    // Both gravity effects also scale the jump, routed through the static
    // PlayerMovement.JumpMultiplier.
    public abstract class PlayerGravityEffect : TimedPlayerEffect
    {
        protected const float NORMAL_GRAVITY = 1f;

        /// <summary>
        /// Null means no baseline is held. It is set on the first Apply and cleared on Revert.
        /// </summary>
        private float? _savedJumpMultiplier;

        protected abstract float GravityMultiplier { get; }
        protected abstract float JumpMultiplier { get; }

        protected PlayerGravityEffect(PriroTiaMod mod, NetworkClient client) : base(mod, client)
        {
        }

        protected override bool Apply(Player player, PlayerMovement movement, out string error)
        {
            // ??= keeps the baseline across rapid successive applications, so
            // reverting always lands back on the true base jump multiplier.
            _savedJumpMultiplier ??= PlayerMovement.JumpMultiplier;

            player.SetGravityMultiplier(GravityMultiplier);
            // This multiplies the saved baseline, not the live value, so repeated applies don't
            // compound. With a base of 1.0, MoonJump gives 1.6 every time, never 1.6 and then
            // 2.56.
            PlayerMovement.JumpMultiplier = _savedJumpMultiplier.Value * JumpMultiplier;
            error = null;
            return true;
        }

        protected override void Revert()
        {
            Player player = PlayerReference.Instance;
            // Gravity resets to the fixed 1x, not to whatever it was before Apply.
            if (player != null) player.SetGravityMultiplier(NORMAL_GRAVITY);

            // Null here means Apply never ran or Revert already ran, so the jump multiplier is
            // left untouched.
            if (_savedJumpMultiplier != null)
            {
                PlayerMovement.JumpMultiplier = _savedJumpMultiplier.Value;
                _savedJumpMultiplier = null;
            }
        }
    }

    [EffectAttribute("moonJump", 60.0f, ["moonJump", "heavyGravity", "player_AntiGravity"])]
    public class MoonJump : PlayerGravityEffect
    {
        public MoonJump(PriroTiaMod mod, NetworkClient client) : base(mod, client)
        {
        }

        protected override float GravityMultiplier => 0.2f;
        protected override float JumpMultiplier => 1.6f;
        protected override string Message => "Moon jump!";
    }

    [EffectAttribute("heavyGravity", 60.0f, ["heavyGravity", "moonJump", "player_AntiGravity"])]
    public class HeavyGravity : PlayerGravityEffect
    {
        public HeavyGravity(PriroTiaMod mod, NetworkClient client) : base(mod, client)
        {
        }

        protected override float GravityMultiplier => 3f;
        protected override float JumpMultiplier => 0.7f;
        protected override string Message => "Heavy legs!";
    }

    [EffectAttribute("playerHeal")]
    public class PlayerHeal : Effect
    {
        public PlayerHeal(PriroTiaMod mod, NetworkClient client) : base(mod, client)
        {
        }

        public override EffectResponse Start(EffectRequest request)
        {
            var health = PlayerReference.Instance.GetComponentInChildren<PlayerHealth>();
            // The dead check comes first, so a dead player gets the dead message rather than a
            // health message.
            if (!health.IsAlive)
            {
                return EffectResponse.Failure(request.ID, "Player is dead unable to be healed.");
            }
            // Full health is taken as 100, and anything at or above it counts as already full.
            if (health.CurrentHealth >= 100.0f)
            {
                return EffectResponse.Failure(request.ID, "Player is already at full health.");
            }
            health.SetHealth(100.0f);
            return EffectResponse.Success(request.ID);
        }
    }

    [EffectAttribute("playerHurt")]
    public class PlayerHurt : Effect
    {
        public PlayerHurt(PriroTiaMod mod, NetworkClient client) : base(mod, client)
        {
        }

        public override EffectResponse Start(EffectRequest request)
        {
            var health = PlayerReference.Instance.GetComponentInChildren<PlayerHealth>();
            if (!health.IsAlive)
            {
                return EffectResponse.Failure(request.ID, "Player is dead unable to be hurt.");
            }
            // The cutoff equals the damage dealt, so the request is refused whenever a full
            // 10-point hit would reach zero. At 15 health the player drops to 5.
            if (health.CurrentHealth <= 10.0f)
            {
                return EffectResponse.Failure(request.ID, "Player too low on health to take damage.");
            }
            health.TakeDamage(10.0f, true, true);
            return EffectResponse.Success(request.ID);
        }
    }

    [EffectAttribute("playerKill")]
    public class PlayerKill : Effect
    {
        public PlayerKill(PriroTiaMod mod, NetworkClient client) : base(mod, client)
        {
        }

        public override EffectResponse Start(EffectRequest request)
        {
            var health = PlayerReference.Instance.GetComponentInChildren<PlayerHealth>();
            // This is the only guard, so a living player at any health is killed.
            if (!health.IsAlive)
            {
                return EffectResponse.Failure(request.ID, "Unable to kill the dead.");
            }
            health.SendDie();
            return EffectResponse.Success(request.ID);
        }
    }

    // Grow/shrink the player avatar via Player.SetScale. Tick re-applies the
    // scale only when the target has changed.
    public abstract class PlayerScaleEffect : TimedPlayerEffect
    {
        protected const float NORMAL_SCALE = 1.0f;
        private const float LERP_TIME = 0.5f;

        /// <summary>
        /// Holds the last scale sent to SetScale, so Tick can tell when the target has moved.
        /// </summary>
        private float m_appliedScale;

        protected abstract float Scale { get; }

        protected PlayerScaleEffect(PriroTiaMod mod, NetworkClient client) : base(mod, client)
        {
        }

        protected override bool Apply(Player player, PlayerMovement movement, out string error)
        {
            m_appliedScale = Scale;
            player.SetScale(m_appliedScale, LERP_TIME);

            error = null;
            return true;
        }

        public override EffectResponse Tick(EffectRequest request)
        {
            var player = PlayerReference.Instance;
            // With no player the tick is skipped and m_appliedScale is kept, so the change is retried
            // on the next tick.
            if (player == null) return null;

            float scale = Scale;
            // A value within 0.01 of the last one sent counts as unchanged, so the lerp isn't
            // restarted every tick. PlayerTiny's Scale is constant, so only Apply ever sets it.
            if (Mathf.Abs(scale - m_appliedScale) < 0.01f) return null;

            m_appliedScale = scale;
            player.SetScale(scale, LERP_TIME);

            return null;
        }

        protected override void Revert()
        {
            var player = PlayerReference.Instance;
            // Revert always returns to 1.0, not to the scale from before Apply.
            if (player != null) player.SetScale(NORMAL_SCALE, LERP_TIME);
        }
    }

    [EffectAttribute("playerTiny", 60.0f, ["playerTiny", "playerGiant", "player_Shrinking"])]
    public class PlayerTiny : PlayerScaleEffect
    {
        public PlayerTiny(PriroTiaMod mod, NetworkClient client) : base(mod, client)
        {
        }

        protected override float Scale => 0.4f;
        protected override string Message => "Honey, I shrunk the dealer!";
    }

    // Grows less while a roof is overhead, checked at a fixed interval.
    [EffectAttribute("playerGiant", 60.0f, ["playerGiant", "playerTiny", "player_Shrinking"])]
    public class PlayerGiant : PlayerScaleEffect
    {
        private const float OUTDOOR_SCALE = 2.2f;
        private const float INDOOR_SCALE = 1.45f;

        private const float CEILING_HEIGHT = 6.0f;
        private const float CHECK_INTERVAL = 0.2f;

        /// <summary>
        /// Starts at 0, so the first read of Scale runs the ceiling check at once.
        /// </summary>
        private float m_nextCheck;
        /// <summary>
        /// Starts false, so the first check logs only when a roof is found.
        /// </summary>
        private bool m_indoors;

        public PlayerGiant(PriroTiaMod mod, NetworkClient client) : base(mod, client)
        {
        }

        protected override float Scale
        {
            get
            {
                float now = Time.time;
                // The raycast runs at most once per 0.2 s; between checks Scale returns the cached
                // result.
                if (now >= m_nextCheck)
                {
                    m_nextCheck = now + CHECK_INTERVAL;

                    bool indoors = HasCeiling();
                    if (indoors != m_indoors)
                    {
                        PriroTiaMod.Instance.Logger.Msg(
                            $"Giant Player: {(indoors ? "roof overhead, shrinking to" : "open sky, growing to")} {(indoors ? INDOOR_SCALE : OUTDOOR_SCALE)}x.");
                    }
                    m_indoors = indoors;
                }

                return m_indoors ? INDOOR_SCALE : OUTDOOR_SCALE;
            }
        }

        protected override string Message => "Big guy!";

        private static bool HasCeiling()
        {
            try
            {
                Player player = PlayerReference.Instance;
                if (player == null) return false;

                // Straight up from just above the player's position; skipping the
                // player's own colliders and triggers leaves only solid geometry.
                RaycastHit[] hits = Physics.RaycastAll(
                    player.transform.position + Vector3.up * 0.5f,
                    Vector3.up,
                    CEILING_HEIGHT);

                // The origin is 0.5 up and the ray is 6 long, so anything from 0.5 to 6.5 above
                // the player's position counts as a roof. RaycastAll hits are not ordered, so
                // every hit is scanned.
                foreach (RaycastHit hit in hits)
                {
                    Collider col = hit.collider;
                    if (col == null || col.isTrigger) continue;
                    // IsChildOf is also true for the player's own transform, so colliders on the
                    // root are skipped too.
                    if (col.transform.IsChildOf(player.transform)) continue;

                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                // Failing open (outdoor scale) beats breaking the effect entirely.
                PriroTiaMod.Instance.Logger.Warning("Giant Player ceiling check failed: " + ex.Message);
                return false;
            }
        }
    }

    public abstract class PlayerSpeedEffect : TimedPlayerEffect
    {
        // A labelled entry on the move speed stack, removed again on revert.
        private const string STACK_LABEL = "PriroTia_Speed";
        private const int STACK_ORDER = 100;

        protected abstract float SpeedMultiplier { get; }

        protected PlayerSpeedEffect(PriroTiaMod mod, NetworkClient client) : base(mod, client)
        {
        }

        protected override bool Apply(Player player, PlayerMovement movement, out string error)
        {
            FloatStack stack = movement.MoveSpeedMultiplierStack;
            // A null stack fails the request with an error instead of throwing.
            if (stack == null)
            {
                error = "Player movement speed is not available right now.";
                return false;
            }

            // Removing by label first keeps at most one entry here. SpeedUp and SpeedDown share
            // STACK_LABEL, so applying either replaces the other's entry, and either Revert
            // removes whichever is present.
            stack.Remove(STACK_LABEL);
            stack.Add(new FloatStack.StackEntry(
                STACK_LABEL,
                SpeedMultiplier,
                FloatStack.EStackMode.Multiply,
                STACK_ORDER));

            error = null;
            return true;
        }

        protected override void Revert()
        {
            PlayerMovement movement = PlayerMovement.Instance;
            movement?.MoveSpeedMultiplierStack?.Remove(STACK_LABEL);
        }
    }

    [EffectAttribute("speedUp", 60.0f, ["speedUp", "speedDown"])]
    public class SpeedUp : PlayerSpeedEffect
    {
        public SpeedUp(PriroTiaMod mod, NetworkClient client) : base(mod, client)
        {
        }

        /// <summary>
        /// In Multiply mode, 2.0 doubles the stacked move speed and SpeedDown's 0.4 leaves 40% of
        /// it.
        /// </summary>
        protected override float SpeedMultiplier => 2.0f;
        protected override string Message => "Speed up!";
    }

    [EffectAttribute("speedDown", 60.0f, ["speedDown", "speedUp"])]
    public class SpeedDown : PlayerSpeedEffect
    {
        public SpeedDown(PriroTiaMod mod, NetworkClient client) : base(mod, client)
        {
        }

        protected override float SpeedMultiplier => 0.4f;
        protected override string Message => "Slowed down!";
    }

    [EffectAttribute([
        "player_Spicy",
        "player_AntiGravity",
        "player_Athletic",
        "player_Balding",
        "player_BrightEyed",
        "player_Calming",
        "player_CalorieDense",
        "player_Cyclopean",
        "player_Disorienting",
        "player_Electrifying",
        "player_Energizing",
        "player_Euphoric",
        "player_Explosive",
        "player_Focused",
        "player_Foggy",
        "player_Gingeritis",
        "player_Glowie",
        "player_Jennerising",
        "player_Laxative",
        "player_Lethal",
        "player_LongFaced",
        "player_Munchies",
        "player_Paranoia",
        "player_Refreshing",
        "player_Schizophrenic",
        "player_Sedating",
        "player_Seizure",
        "player_Shrinking",
        "player_Slippery",
        "player_Smelly",
        "player_Sneaky",
        "player_ThoughtProvoking",
        "player_Toxic",
        "player_TropicThunder",
        "player_Zombifying"], 30.0f, true)]
    public class PlayerEffect : Effect
    {
        /// <summary>
        /// Non-public methods are included, so a status method is found whatever its access.
        /// </summary>
        private static readonly BindingFlags StatusMethodFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        public PlayerEffect(PriroTiaMod mod, NetworkClient client) : base(mod, client)
        {
        }

        public override EffectResponse Start(EffectRequest request)
        {
            Player player = PlayerReference.Instance;
            var health = player.GetComponentInChildren<PlayerHealth>();
            if (!health.IsAlive)
            {
                return EffectResponse.Failure(request.ID, "Unable to set a status when player is dead.");
            }

            // "player_Spicy" yields "Spicy". A code with no underscore yields empty here and fails
            // as a missing code.
            string statusName = GetStatusCode(request.code);

            if (!string.IsNullOrEmpty(statusName))
            {
                // Block stacking a status that is already active.
                if (statusName == "Disorienting" && player.Disoriented) return EffectResponse.Failure(request.ID, "Player is already under the influence of Disorienting effect.");
                if (statusName == "Paranoia" && player.Paranoid) return EffectResponse.Failure(request.ID, "Player is already under the influence of Paranoia effect.");
                if (statusName == "Schizophrenic" && player.Schizophrenic) return EffectResponse.Failure(request.ID, "Player is already under the influence of Schizophrenic effect.");
                if (statusName == "Seizure" && player.Seizure) return EffectResponse.Failure(request.ID, "Player is already under the influence of Seizure effect.");
                if (statusName == "Slippery" && player.Slippery) return EffectResponse.Failure(request.ID, "Player is already under the influence of Slippery effect.");
                if (statusName == "Sneaky" && player.Sneaky) return EffectResponse.Failure(request.ID, "Player is already under the influence of Sneaky effect.");

                // Only the six statuses above are checked for being active already; any other is
                // applied again even while active.
                object? status = StatusFactory.CreateStatus(statusName);
                if (status == null)
                {
                    PriroTiaMod.Instance.Logger.Warning($"No status constructor found for player status '{statusName}'.");
                    return EffectResponse.Failure(request.ID, $"Unsupported player status '{statusName}'.");
                }

                // These names are tried exactly, in this order, before the fallback in
                // ResolveStatusMethod.
                bool applied = TryInvokeStatusMethod(status, player,
                    ["ApplyToPlayer", "Apply", "Enable", "Activate", "AddToPlayer"]);

                if (!applied)
                {
                    return EffectResponse.Failure(request.ID, $"Unable to apply player status '{statusName}'.");
                }
            }
            else
            {
                return EffectResponse.Failure(request.ID, "Missing player status code.");
            }

            // This is reached only after a successful apply, because every failure returns
            // earlier.
            StatusEffectSystem.CustomUIMessage($"Activated {statusName} Effect!");
            return EffectResponse.Success(request.ID);
        }

        public override EffectResponse Stop(EffectRequest request)
        {
            Player player = PlayerReference.Instance;
            // Unlike Start, a code without an underscore is used whole, so "Spicy" still resolves
            // to Spicy.
            string statusName = GetStatusCode(request.code, keepWholeCodeWhenNoSeparator: true);

            if (!string.IsNullOrEmpty(statusName))
            {
                object? status = StatusFactory.CreateStatus(statusName);
                if (status == null)
                {
                    PriroTiaMod.Instance.Logger.Warning($"No status constructor found while clearing player status '{statusName}'.");
                    // This early return also skips the banner reset and the Schizophrenic cleanup
                    // below.
                    return EffectResponse.Finished(request.ID);
                }

                bool cleared = TryInvokeStatusMethod(status, player,
                    ["ClearFromPlayer", "Clear", "Disable", "Deactivate", "RemoveFromPlayer", "Remove"]);
                if (!cleared)
                {
                    PriroTiaMod.Instance.Logger.Warning($"Unable to find a clear method for player status '{statusName}'.");
                }
            }

            // The banner is cleared even when no clear method was found.
            StatusEffectSystem.CustomUIMessage("");

            // These flags and the audio distortion are reset directly, whether or not a clear
            // method ran. Disoriented is reset along with Schizophrenic.
            if (statusName == "Schizophrenic")
            {
                player.Disoriented = false;
                player.Schizophrenic = false;
                AudioManager audioManager = Singleton<AudioManager>.Instance;
                if (audioManager != null)
                {
                    audioManager.SetDistorted(false, 5f);
                }
            }

            return EffectResponse.Finished(request.ID);
        }

        private static string GetStatusCode(string code, bool keepWholeCodeWhenNoSeparator = false)
        {
            if (string.IsNullOrWhiteSpace(code))
            {
                return string.Empty;
            }

            // Effect names are "{category}_{StatusName}" (e.g. "player_Spicy"), so the
            // status is the second part.
            string[] parts = code.Split('_', StringSplitOptions.RemoveEmptyEntries);
            // Extra parts are ignored, so "a_B_C" yields "B". RemoveEmptyEntries makes
            // "player__Spicy" still yield "Spicy".
            if (parts.Length > 1)
            {
                return parts[1];
            }

            return keepWholeCodeWhenNoSeparator ? code : string.Empty;
        }

        /// <summary>
        /// Returns false rather than throwing when no method is found or the call throws, and logs
        /// either case.
        /// </summary>
        private static bool TryInvokeStatusMethod(object status, object target, params string[] candidateNames)
        {
            MethodInfo? method = ResolveStatusMethod(status.GetType(), target.GetType(), candidateNames);
            if (method == null)
            {
                // Lists the sorted, deduplicated one-arg method names to show what the status type
                // offers.
                string availableMethods = string.Join(", ", status.GetType()
                    .GetMethods(StatusMethodFlags)
                    .Where(m => m.GetParameters().Length == 1)
                    .Select(m => m.Name)
                    .Distinct()
                    .OrderBy(name => name, StringComparer.OrdinalIgnoreCase));

                PriroTiaMod.Instance.Logger.Warning(
                    $"No compatible status method found on '{status.GetType().FullName}' for target '{target.GetType().FullName}'. Available one-arg methods: {availableMethods}");
                return false;
            }

            try
            {
                method.Invoke(status, [target]);
                return true;
            }
            catch (Exception ex)
            {
                // Invoke wraps the method's own exception in TargetInvocationException; logging
                // the whole exception keeps the inner one.
                PriroTiaMod.Instance.Logger.Error($"Failed to invoke '{method.Name}' on '{status.GetType().FullName}': {ex}");
                return false;
            }
        }

        private static MethodInfo? ResolveStatusMethod(Type statusType, Type targetType, IEnumerable<string> candidateNames)
        {
            // The first pass uses exact, case-sensitive names in candidate order, so the earliest
            // listed name wins.
            foreach (string candidateName in candidateNames)
            {
                MethodInfo? exactOneArg = statusType.GetMethods(StatusMethodFlags)
                    .FirstOrDefault(method =>
                        string.Equals(method.Name, candidateName, StringComparison.Ordinal) &&
                        IsCompatibleStatusMethod(method, targetType));

                if (exactOneArg != null)
                {
                    return exactOneArg;
                }
            }

            // When no name matches exactly, a compatible one-arg method whose name matches a
            // candidate case-insensitively is ranked by GetMethodPriority and then by shortest name.
            return statusType.GetMethods(StatusMethodFlags)
                .Where(method => IsCompatibleStatusMethod(method, targetType))
                .Where(method => GetMethodPriority(method.Name, candidateNames) < int.MaxValue / 2)
                .OrderBy(method => GetMethodPriority(method.Name, candidateNames))
                .ThenBy(method => method.Name.Length)
                .FirstOrDefault();
        }

        private static bool IsCompatibleStatusMethod(MethodInfo method, Type targetType)
        {
            ParameterInfo[] parameters = method.GetParameters();
            // Only single-parameter methods qualify, matching the single target passed to Invoke.
            if (parameters.Length != 1)
            {
                return false;
            }

            Type parameterType = parameters[0].ParameterType;
            // Assignability in either direction counts as a match, and so does the same full or
            // simple type name, even when neither type is assignable to the other.
            return parameterType.IsAssignableFrom(targetType) ||
                   targetType.IsAssignableFrom(parameterType) ||
                   string.Equals(parameterType.FullName, targetType.FullName, StringComparison.Ordinal) ||
                   string.Equals(parameterType.Name, targetType.Name, StringComparison.Ordinal);
        }

        private static int GetMethodPriority(string methodName, IEnumerable<string> candidateNames)
        {
            // This is the case-insensitive index in the candidate list; int.MaxValue / 2 is the
            // not-found marker, far above any real index. For example, "apply" scores 1 against
            // the apply list.
            int candidateIndex = candidateNames
                .Select((name, idx) => new { name, idx })
                .Where(item => string.Equals(item.name, methodName, StringComparison.OrdinalIgnoreCase))
                .Select(item => item.idx)
                .DefaultIfEmpty(int.MaxValue / 2)
                .First();

            if (candidateIndex != int.MaxValue / 2)
            {
                return candidateIndex;
            }

            // Names that merely contain one of these words rank after every listed name, and all
            // other names rank last at int.MaxValue; ResolveStatusMethod's fallback skips both.
            if (methodName.Contains("Apply", StringComparison.OrdinalIgnoreCase) ||
                methodName.Contains("Clear", StringComparison.OrdinalIgnoreCase) ||
                methodName.Contains("Remove", StringComparison.OrdinalIgnoreCase) ||
                methodName.Contains("Activate", StringComparison.OrdinalIgnoreCase) ||
                methodName.Contains("Deactivate", StringComparison.OrdinalIgnoreCase))
            {
                return int.MaxValue / 2 + 1;
            }

            return int.MaxValue;
        }
    }
}
