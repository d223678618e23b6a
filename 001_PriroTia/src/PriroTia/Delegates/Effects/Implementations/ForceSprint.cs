using ConnectorLib.JSON;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.PlayerScripts;

namespace PriroTia.Delegates.Effects.Implementations
{
    using PlayerMovement = Il2CppScheduleOne.PlayerScripts.PlayerMovement;
    [Effect("forceSprint", 60, "forceSprint", "noSprint")]
    public class ForceSprint : TimedPlayerEffect
    {
        internal const string SPRINT_BLOCKER = "PriroTia_NoSprint";

        public ForceSprint(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        private bool? _staminaRequired;

        protected override string Message => "Can't stop running!";

        protected override bool Apply(Il2CppScheduleOne.PlayerScripts.Player player, PlayerMovement movement, out string? error)
        {
            // Remove the SPRINT_BLOCKER blocker so it cannot stop the forced sprint.
            movement.RemoveSprintBlocker(SPRINT_BLOCKER);
            // Capture the global stamina setting only once, so a second Apply without a Revert
            // does not record false as the original.
            _staminaRequired ??= PlayerMovement.SprintingRequiresStamina;
            PlayerMovement.SprintingRequiresStamina = false;
            movement.ForceSprint = true;
            error = null;
            return true;
        }

        protected override void Revert()
        {
            var movement = PlayerSingleton<PlayerMovement>.Instance;
            if (movement != null)
            {
                movement.ForceSprint = false;
            }

            // Restore the global setting only if this instance changed it, then forget it so the
            // next Apply captures it fresh.
            if (_staminaRequired.HasValue)
            {
                PlayerMovement.SprintingRequiresStamina = _staminaRequired.Value;
                _staminaRequired = null;
            }
        }
    }
}
