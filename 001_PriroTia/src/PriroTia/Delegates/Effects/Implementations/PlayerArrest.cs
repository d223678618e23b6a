using Il2CppScheduleOne.PlayerScripts.Health;
using Il2CppScheduleOne.PlayerScripts;
using ConnectorLib.JSON;

namespace PriroTia.Delegates.Effects.Implementations
{
    using PlayerHealth = Il2CppScheduleOne.PlayerScripts.Health.PlayerHealth;
    [Effect("playerArrest")]
    public class PlayerArrest : Effect
    {
        public PlayerArrest(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request)
        {
            var player = PriroTia.Harmony.PlayerPatch.PlayerReference.Instance;
            var health = player.GetComponentInChildren<PlayerHealth>();
            if (!health.IsAlive)
            {
                return EffectResponse.Failure(request.ID, "Unable to arrest the dead.");
            }

            // An already arrested player gets Failure, not Retry, so the request is not kept for
            // later.
            if (player.IsArrested)
            {
                return EffectResponse.Failure(request.ID, "Unable to arrest player while they are arrested.");
            }

            // The arrest is triggered on this client with no host check, unlike time and vehicle
            // commands.
            player.Arrest_Client();
            return EffectResponse.Success(request.ID);
        }
    }
}
