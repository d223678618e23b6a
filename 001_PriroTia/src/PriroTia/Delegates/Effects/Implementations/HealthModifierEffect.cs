/*
 * Handles two timed health effects: ohko holds the player at 1 hp and invul holds them at full
 * health. Start and Tick enforce the chosen rule each frame. Stop refills health only after ohko.
 */
using ConnectorLib.JSON;

namespace PriroTia.Delegates.Effects.Implementations;

[Effect(new[] { "ohko", "invul" }, 30f, "ohko", "invul")]
public class HealthModifierEffect : Effect
{
    // Counts invul ticks so the health flash plays every 16th one.
    private int _frames;

    public HealthModifierEffect(PriroTiaMod mod, NetworkClient client) : base(mod, client)
    {
    }

    public override EffectResponse Start(EffectRequest request)
    {
        if (HasConflict(request))
        {
            return EffectResponse.Retry(request.ID);
        }

        var player = GameHelper.Player;
        if (player == null)
        {
            return EffectResponse.Retry(request.ID);
        }

        _frames = 0;

        if (request.code == "ohko" && player.hp > 1)
        {
            player.hp = 1;
        }

        return EffectResponse.Success(request.ID);
    }

    public override EffectResponse? Tick(EffectRequest request)
    {
        var player = GameHelper.Player;
        if (player == null)
        {
            return null;
        }

        if (request.code == "ohko")
        {
            if (player.hp > 1)
            {
                player.hp = 1;
            }

            return null;
        }

        // invul does not revive a dead player; it refills only while the player is alive.
        if (player.dead || player.hp <= 0)
        {
            return null;
        }

        // The cap of GameHelper.MaxHealth, antiHp subtracted, e.g. 200 - 30 = 170 on difficulty 0.
        player.hp = (int)GameHelper.MaxHealth(player);

        _frames++;
        // Flashes the health bar once per 16 ticks, e.g. on ticks 16, 32 and 48.
        if (_frames % 16 == 0 && player.hpFlash != null)
        {
            player.hpFlash.Flash(1f);
        }

        return null;
    }

    public override EffectResponse Stop(EffectRequest request)
    {
        // Stopping invul leaves health as it is; only ohko refills to the cap, computed the same
        // way as in Tick.
        if (request.code != "ohko")
        {
            return EffectResponse.Finished(request.ID);
        }

        var player = GameHelper.Player;
        if (player != null)
        {
            player.hp = (int)GameHelper.MaxHealth(player);
        }

        return EffectResponse.Finished(request.ID);
    }
}
