/*
 * Blocks dashing and sliding by setting the player's modNoDashSlide flag on every tick and
 * clearing it on stop. Setting it each tick reapplies it to whichever player object is current.
 */
using ConnectorLib.JSON;

namespace PriroTia.Delegates.Effects.Implementations;

[Effect("nodash", 30f, true)]
public class NoDashEffect : Effect
{
    public NoDashEffect(PriroTiaMod mod, NetworkClient client) : base(mod, client)
    {
    }

    public override EffectResponse Start(EffectRequest request)
    {
        if (HasConflict(request))
        {
            return EffectResponse.Retry(request.ID);
        }

        // Start does not touch the player; the flag is first set on the next Tick.
        return EffectResponse.Success(request.ID);
    }

    public override EffectResponse? Tick(EffectRequest request)
    {
        var player = GameHelper.Player;
        if (player != null)
        {
            player.modNoDashSlide = true;
        }

        return null;
    }

    public override EffectResponse Stop(EffectRequest request)
    {
        var player = GameHelper.Player;
        if (player != null)
        {
            player.modNoDashSlide = false;
        }

        return EffectResponse.Finished(request.ID);
    }
}
