using PriroTia.Utilities;
using ConnectorLib;
using ConnectorLib.JSON;
using Il2CppSystem.Collections.Generic;
using Last.Data;
using Last.Data.Master;
using Last.Data.User;
using Last.Defaine;
using Last.Management;
using Last.Map;
using Last.UI;
using Last.UI.KeyInput;
using UnityEngine;
using UnityEngine.UI;

namespace PriroTia.Delegates.Effects.Implementations;

[Effect("forcebattle")]
public class ForceBattle(PriroTiaMod mod, NetworkClient client) : Effect(mod, client)
{
    public override EffectResponse Start(EffectRequest request)
    {
        try
        {
            // When no encounter can start right now, the request is retried later instead of
            // failing.
            if (!EncounterUtility.CanStartEncounter())
                return EffectResponse.Retry(request.ID);

            // start a random battle
            if (!EncounterUtility.TryStartRandomEncounter(0))
                return EffectResponse.Retry(request.ID);

            return EffectResponse.Success(request.ID);
        }
        catch (System.Exception e)
        {
            // Any exception from the encounter helpers is logged and also becomes a retry.
            PriroTiaMod.LogDebug($"effect error: {e}");
            return EffectResponse.Retry(request.ID);
        }
    }
}
