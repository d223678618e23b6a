using ConnectorLib.JSON;
using PriroTia.Network;
using Mimic.Actors;

namespace PriroTia.Delegates.Effects.Implementations
{
    [EffectAttribute("resetDungeonElapsedTime")]
    public class ResetDungeonElapsedTime : Effect
    {
        public ResetDungeonElapsedTime(PriroTiaMod mod, NetworkClient client) : base(mod, client)
        {
        }

        /// <summary>
        /// The executor is handed to HandleClientHostRequest, not called here, so routing between
        /// client and host is decided there.
        /// </summary>
        public override EffectResponse Start(EffectRequest request)
        {
            return ClientHostCommunication.HandleClientHostRequest(request, "resetDungeonElapsedTime", 
                (req) => EffectExecutor.ExecuteResetDungeonElapsedTime(req, Mod.Logger));
        }
    }
}
