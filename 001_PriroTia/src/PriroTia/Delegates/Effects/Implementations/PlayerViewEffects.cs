using ConnectorLib.JSON;
using static PriroTia.Harmony.PlayerPatch;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.PlayerScripts;
using UnityEngine;

namespace PriroTia.Delegates.Effects.Implementations
{
    using Player = Il2CppScheduleOne.PlayerScripts.Player;
    using PlayerMovement = Il2CppScheduleOne.PlayerScripts.PlayerMovement;
    public abstract class PlayerFovEffect : TimedPlayerEffect
    {
        private const float LERP_TIME = 0.4f;

        protected abstract float Fov { get; }

        protected PlayerFovEffect(PriroTiaMod mod, NetworkClient client) : base(mod, client)
        {
        }

        protected override bool Apply(Player player, PlayerMovement movement, out string error)
        {
            // Without a camera the effect fails with an error rather than starting.
            PlayerCamera camera = PlayerSingleton<PlayerCamera>.Instance;
            if (camera == null)
            {
                error = "The player camera is not available right now.";
                return false;
            }

            // Both FOV effects blend over the same 0.4 s. 25 narrows the view and 120 widens it.
            camera.OverrideFOV(Fov, LERP_TIME);
            error = null;
            return true;
        }

        /// <summary>
        /// No previous FOV is stored; Revert only ends the override, blending out over 0.4 s.
        /// </summary>
        protected override void Revert()
        {
            PlayerCamera camera = PlayerSingleton<PlayerCamera>.Instance;
            if (camera != null) camera.StopFOVOverride(LERP_TIME);
        }
    }

    [EffectAttribute("tunnelVision", 60.0f, ["tunnelVision", "fishEye"])]
    public class TunnelVision : PlayerFovEffect
    {
        public TunnelVision(PriroTiaMod mod, NetworkClient client) : base(mod, client)
        {
        }

        protected override float Fov => 25f;
        protected override string Message => "Tunnel vision!";
    }

    [EffectAttribute("fishEye", 60.0f, ["fishEye", "tunnelVision"])]
    public class FishEye : PlayerFovEffect
    {
        public FishEye(PriroTiaMod mod, NetworkClient client) : base(mod, client)
        {
        }

        protected override float Fov => 120f;
        protected override string Message => "Fish eye!";
    }

    [EffectAttribute("playerInvisible", 60.0f, true)]
    public class PlayerInvisible : TimedPlayerEffect
    {
        public PlayerInvisible(PriroTiaMod mod, NetworkClient client) : base(mod, client)
        {
        }

        protected override string Message => "Invisible!";

        protected override bool Apply(Player player, PlayerMovement movement, out string error)
        {
            player.SetVisible(false, true);
            error = null;
            return true;
        }

        protected override void Revert()
        {
            // Revert has no player argument, so it fetches the current player and skips when there
            // is none.
            Player player = PlayerReference.Instance;
            if (player != null) player.SetVisible(true, true);
        }
    }
}
