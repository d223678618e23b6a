using ConnectorLib.JSON;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.PlayerScripts;

namespace PriroTia.Delegates.Effects.Implementations
{
    using PlayerMovement = Il2CppScheduleOne.PlayerScripts.PlayerMovement;
    [Effect("freezePlayer", 10, true)]
    public class FreezePlayer : TimedPlayerEffect
    {
        public FreezePlayer(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        protected override string Message => "Frozen!";

        protected override bool Apply(Il2CppScheduleOne.PlayerScripts.Player player, PlayerMovement movement, out string? error)
        {
            // Refused while in a vehicle. The base then reports Retry, so the effect can run once
            // the player is on foot.
            if (player.CurrentVehicle != null)
            {
                error = "Unable to freeze the player while they are driving.";
                return false;
            }

            movement.CanMove = false;
            error = null;
            return true;
        }

        protected override void Revert()
        {
            // Revert takes no arguments and may run after a failed Apply, so movement is looked up
            // again.
            var movement = PlayerSingleton<PlayerMovement>.Instance;
            if (movement != null)
            {
                movement.CanMove = true;
            }
        }
    }
}
