/*
 * Sets a shared combat flag on every tick while the timed effect runs and clears it when the
 * effect stops. If HasConflict reports a clash, Start returns a retry response.
 */
using ConnectorLib.JSON;
using UnityEngine;

namespace PriroTia.Delegates.Effects.Implementations;

[Effect("nopunch", 30f, true)]
public class NoPunchEffect(PriroTiaMod mod, NetworkClient client) : Effect(mod, client)
{
    public override EffectResponse Start(EffectRequest request)
    {
        if (HasConflict(request))
            return EffectResponse.Retry(request.ID);

        return EffectResponse.Success(request.ID);
    }

    public override EffectResponse Tick(EffectRequest request)
    {
        CombatFlags.NoPunchActive = true;
        return null;
    }

    public override EffectResponse Stop(EffectRequest request)
    {
        CombatFlags.NoPunchActive = false;
        return EffectResponse.Finished(request.ID);
    }
}
