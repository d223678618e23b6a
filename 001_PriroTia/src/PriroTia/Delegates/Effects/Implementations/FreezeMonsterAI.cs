using ConnectorLib.JSON;
using PriroTia.Network;
using Newtonsoft.Json.Linq;
using Mimic.Actors;
using UnityEngine;

namespace PriroTia.Delegates.Effects.Implementations
{
    // Effect: freezeMonsterAI
    // Friert KI (AI) von Monstern ein, so dass sie nicht mehr reagieren/angreifen
    [EffectAttribute("freezeMonsterAI", 10f)]
    public class FreezeMonsterAI : Effect
    {
        public FreezeMonsterAI(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request)
        {
            string handlerCode = request.code ?? "freezeMonsterAI";

            // Passing false starts the freeze; Stop passes true to lift it.
            return PriroTia.Network.ClientHostCommunication.HandleClientHostRequest(
                request,
                handlerCode,
                (req) => EffectExecutor.ExecuteFreezeMonsterAI(req, false, Mod.Logger));
        }

        /// <summary>
        /// The host unfreezes directly. A client sends a request to the host instead of touching
        /// monster AI itself.
        /// </summary>
        public override EffectResponse Stop(EffectRequest request)
        {
            // Aktiviere KI wieder
            if (GameHelpers.IsHost())
            {
                EffectExecutor.ExecuteFreezeMonsterAI(request, true, Mod.Logger);
            }
            else
            {
                // Client fordert Host zum Unfreeze auf
                PriroTia.Network.PriroTiaNetworkHandler.SendUnfreezeAIToHost(Mod.Logger);
            }
            // Lokale UI-Entfernung
            EffectUIManager.RemoveEffect("Freeze Monster AI", Mod.Logger);
            // The UI entry is removed and Finished is returned on both sides, without waiting for
            // the host to confirm the unfreeze.
            return EffectResponse.Finished(request.ID, null);
        }
    }
}
