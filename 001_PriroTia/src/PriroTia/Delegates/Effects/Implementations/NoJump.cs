using ConnectorLib.JSON;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.PlayerScripts;

namespace PriroTia.Delegates.Effects.Implementations
{
    using PlayerMovement = Il2CppScheduleOne.PlayerScripts.PlayerMovement;
    [Effect("noJump", 60, true)]
    public class NoJump : TimedPlayerEffect
    {
        public NoJump(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        protected override string Message => "You can't jump!";

        protected override bool Apply(Il2CppScheduleOne.PlayerScripts.Player player, PlayerMovement movement, out string? error)
        {
            // Apply never fails, so a retry for this effect only comes from a missing player,
            // death, or missing movement.
            movement.CanJump = false;
            error = null;
            return true;
        }

        protected override void Revert()
        {
            // Jumping is restored every time, including after a failed Start.
            var movement = PlayerSingleton<PlayerMovement>.Instance;
            if (movement != null)
            {
                movement.CanJump = true;
            }
        }
    }
}
