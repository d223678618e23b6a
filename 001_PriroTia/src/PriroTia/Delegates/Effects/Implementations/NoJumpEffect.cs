/*
 * Blocks jumping by setting the player's modNoJump flag on every tick and clearing it when the
 * effect stops. Start only checks for conflicts, so the flag is first set on the next Tick. Stop
 * clears it only if a player is found.
 */
using ConnectorLib.JSON;

namespace PriroTia.Delegates.Effects.Implementations;

[Effect("nojump", 30f, "nojump", "lowjump", "highjump", "ultrajump")]
public class NoJumpEffect : Effect
{
    public NoJumpEffect(PriroTiaMod mod, NetworkClient client) : base(mod, client)
    {
    }

    public override EffectResponse Start(EffectRequest request)
    {
        if (HasConflict(request))
        {
            return EffectResponse.Retry(request.ID);
        }

        return EffectResponse.Success(request.ID);
    }

    public override EffectResponse? Tick(EffectRequest request)
    {
        var player = GameHelper.Player;
        if (player != null)
        {
            player.modNoJump = true;
        }

        return null;
    }

    public override EffectResponse Stop(EffectRequest request)
    {
        var player = GameHelper.Player;
        if (player != null)
        {
            player.modNoJump = false;
        }

        return EffectResponse.Finished(request.ID);
    }
}
