/*
 * Implements effects aimed at the player: instant damage and healing scaled from
 * GameHelper.MaxHealth, and point grants and deductions through GameProgressSaver, each with a HUD
 * message and a UI refresh. It also has a jump that needs ground, and launches along the player's
 * up or forward axis. Every effect that needs the player returns a retry response when
 * GameHelper.Player is null. The timed jump-power effect scales jumpPower on Start and applies it
 * again in Tick if a different player instance appears. On Stop it writes the saved value back, so
 * its two fields must stay paired.
 */
using ConnectorLib.JSON;
using UnityEngine;

namespace PriroTia.Delegates.Effects.Implementations;

[Effect("damage20")]
public class Damage20Effect(PriroTiaMod mod, NetworkClient client) : Effect(mod, client)
{
    public override EffectResponse Start(EffectRequest request)
    {
        var player = GameHelper.Player;
        if (player == null) return EffectResponse.Retry(request.ID);

        // The damage is one fifth of the max-health value: a max of 100 gives 20.
        var damage = GameHelper.MaxHealth(player) / 5f;
        // Refuses any hit that would leave 0 or less: hp 20 against damage 20 is retried, while hp
        // 21 takes the hit and keeps 1.
        if (player.hp <= damage)
            return EffectResponse.Retry(request.ID, "Health Too Low");

        // The cast truncates, so a max of 99 gives 19.8, which is dealt as 19.
        player.GetHurt((int)damage);

        return EffectResponse.Success(request.ID);
    }
}

[Effect("damage50")]
public class Damage50Effect(PriroTiaMod mod, NetworkClient client) : Effect(mod, client)
{
    public override EffectResponse Start(EffectRequest request)
    {
        var player = GameHelper.Player;
        if (player == null) return EffectResponse.Retry(request.ID);

        // The damage is half the max-health value: a max of 100 gives 50, so hp 50 is retried and
        // hp 51 is left with 1.
        var damage = GameHelper.MaxHealth(player) / 2f;
        if (player.hp <= damage)
            return EffectResponse.Retry(request.ID, "Health Too Low");

        player.GetHurt((int)damage);

        return EffectResponse.Success(request.ID);
    }
}

[Effect("heal20")]
public class Heal20Effect(PriroTiaMod mod, NetworkClient client) : Effect(mod, client)
{
    public override EffectResponse Start(EffectRequest request)
    {
        var player = GameHelper.Player;
        if (player == null) return EffectResponse.Retry(request.ID);

        var maxHP = GameHelper.MaxHealth(player);
        var healAmount = maxHP / 5f;
        // Only a full bar is refused, so healing is still requested when the missing health is
        // smaller than the heal amount.
        if (player.hp >= maxHP)
            return EffectResponse.Retry(request.ID, "Already at full health");

        // The heal amount is truncated to an int: a max of 99 gives 19.8, which is requested as
        // 19.
        player.GetHealth((int)healAmount, false);

        return EffectResponse.Success(request.ID);
    }
}

[Effect("heal50")]
public class Heal50Effect(PriroTiaMod mod, NetworkClient client) : Effect(mod, client)
{
    public override EffectResponse Start(EffectRequest request)
    {
        var player = GameHelper.Player;
        if (player == null) return EffectResponse.Retry(request.ID);

        var maxHP = GameHelper.MaxHealth(player);
        var healAmount = maxHP / 2f;
        // Same full-health check as heal20, but the amount is half the max-health value.
        if (player.hp >= maxHP)
            return EffectResponse.Retry(request.ID, "Already at full health");

        player.GetHealth((int)healAmount, false);

        return EffectResponse.Success(request.ID);
    }
}

/// <summary>
/// One class serves three codes, and GetMultiplier turns request.code into the jump-power factor.
/// </summary>
[Effect(["lowjump", "highjump", "ultrajump"], 30f, new[] { "lowjump", "highjump", "ultrajump", "nojump" })]
public class JumpPowerEffect(PriroTiaMod mod, NetworkClient client) : Effect(mod, client)
{
    // The player's jump power before scaling, which Stop writes back.
    private float _originalJumpPower;
    // The player instance currently scaled; it is null before Start and after Stop.
    private NewMovement _appliedPlayer;

    public override EffectResponse Start(EffectRequest request)
    {
        if (HasConflict(request)) return EffectResponse.Retry(request.ID);

        var player = GameHelper.Player;
        if (player == null) return EffectResponse.Retry(request.ID);

        Apply(player, request.code);

        return EffectResponse.Success(request.ID);
    }

    public override EffectResponse Tick(EffectRequest request)
    {
        var player = GameHelper.Player;
        // A different player instance has not been scaled yet, so Apply runs again and replaces
        // the saved original with that instance's own value.
        if (player != null && player != _appliedPlayer)
            Apply(player, request.code);

        return null;
    }

    public override EffectResponse Stop(EffectRequest request)
    {
        // Only the last scaled instance is restored; the null check covers a Stop that comes
        // without a successful Apply.
        if (_appliedPlayer != null)
            _appliedPlayer.jumpPower = _originalJumpPower;

        _appliedPlayer = null;
        return EffectResponse.Finished(request.ID);
    }

    private void Apply(NewMovement player, string code)
    {
        // Saved before scaling so that Stop can restore it: 90 with highjump becomes 180 and goes
        // back to 90.
        _originalJumpPower = player.jumpPower;
        player.jumpPower *= GetMultiplier(code);
        _appliedPlayer = player;
    }

    private static float GetMultiplier(string code) => code switch
    {
        "lowjump"   => 0.5f,
        "highjump"  => 2f,
        "ultrajump" => 3f,
        _           => 1f
    };
}

[Effect("money5")]
public class Money5Effect(PriroTiaMod mod, NetworkClient client) : Effect(mod, client)
{
    public override EffectResponse Start(EffectRequest request)
    {
        GameProgressSaver.AddMoney(5000);
        MonoSingleton<HudMessageReceiver>.Instance.SendHudMessage("PriroTia Gave 5000 Points", "", "", 0,
            false, false, true);

        // Runs after AddMoney, so the refresh sees the new total.
        GameHelper.UpdateMoneyUI();

        return EffectResponse.Success(request.ID);
    }
}

[Effect("money25")]
public class Money25Effect(PriroTiaMod mod, NetworkClient client) : Effect(mod, client)
{
    public override EffectResponse Start(EffectRequest request)
    {
        GameProgressSaver.AddMoney(25000);
        MonoSingleton<HudMessageReceiver>.Instance.SendHudMessage("PriroTia Gave 25000 Points", "", "", 0,
            false, false, true);

        GameHelper.UpdateMoneyUI();

        return EffectResponse.Success(request.ID);
    }
}

[Effect("money-5")]
public class MoneyMinus5Effect(PriroTiaMod mod, NetworkClient client) : Effect(mod, client)
{
    public override EffectResponse Start(EffectRequest request)
    {
        // A balance below the cost gives a retry response; exactly 5000 is allowed and leaves 0.
        if (GameProgressSaver.GetMoney() < 5000)
            return EffectResponse.Retry(request.ID, "Not Enough Money");
        GameProgressSaver.AddMoney(-5000);
        MonoSingleton<HudMessageReceiver>.Instance.SendHudMessage("PriroTia Took 5000 Points", "", "", 0, false, false, true);

        GameHelper.UpdateMoneyUI();

        return EffectResponse.Success(request.ID);
    }
}

[Effect("money-25")]
public class MoneyMinus25Effect(PriroTiaMod mod, NetworkClient client) : Effect(mod, client)
{
    public override EffectResponse Start(EffectRequest request)
    {
        // The same rule with 25000: a balance of 24999 is retried.
        if (GameProgressSaver.GetMoney() < 25000)
            return EffectResponse.Retry(request.ID, "Not Enough Money");
        GameProgressSaver.AddMoney(-25000);
        MonoSingleton<HudMessageReceiver>.Instance.SendHudMessage("PriroTia Took 25000 Points", "", "", 0, false, false, true);

        GameHelper.UpdateMoneyUI();

        return EffectResponse.Success(request.ID);
    }
}

[Effect("money-100")]
public class MoneyMinus100Effect(PriroTiaMod mod, NetworkClient client) : Effect(mod, client)
{
    public override EffectResponse Start(EffectRequest request)
    {
        // A balance below 100 gives a retry response; exactly 100 is allowed and leaves 0.
        if (GameProgressSaver.GetMoney() < 100)
            return EffectResponse.Retry(request.ID, "Not Enough Money");
        GameProgressSaver.AddMoney(-100);

        MonoSingleton<HudMessageReceiver>.Instance.SendHudMessage("PriroTia Took 100 Points", "", "", 0, false, false, true);
        GameHelper.UpdateMoneyUI();

        return EffectResponse.Success(request.ID);
    }
}

[Effect("jump")]
public class JumpEffect(PriroTiaMod mod, NetworkClient client) : Effect(mod, client)
{
    public override EffectResponse Start(EffectRequest request)
    {
        var player = GameHelper.Player;
        if (player == null) return EffectResponse.Retry(request.ID);

        // A null groundProperties counts as not on ground, the same as ground that forbids
        // jumping.
        if (player.groundProperties == null || !player.groundProperties.canJump)
            return EffectResponse.Retry(request.ID, "Not on Ground");

        player.Jump();
        return EffectResponse.Success(request.ID);
    }
}

[Effect("launch")]
public class LaunchEffect(PriroTiaMod mod, NetworkClient client) : Effect(mod, client)
{
    public override EffectResponse Start(EffectRequest request)
    {
        var player = GameHelper.Player;
        if (player == null) return EffectResponse.Retry(request.ID);

        // Launches along the player's local up vector with strength 300; megalaunch uses 600.
        player.Launch(player.transform.up * 300, 8f, false);
        return EffectResponse.Success(request.ID);
    }
}

[Effect("megalaunch")]
public class MegaLaunchEffect(PriroTiaMod mod, NetworkClient client) : Effect(mod, client)
{
    public override EffectResponse Start(EffectRequest request)
    {
        var player = GameHelper.Player;
        if (player == null) return EffectResponse.Retry(request.ID);

        player.Launch(player.transform.up * 600, 8f, false);
        return EffectResponse.Success(request.ID);
    }
}

[Effect("forward")]
public class ForwardEffect(PriroTiaMod mod, NetworkClient client) : Effect(mod, client)
{
    public override EffectResponse Start(EffectRequest request)
    {
        var player = GameHelper.Player;
        if (player == null) return EffectResponse.Retry(request.ID);

        // The player's local forward axis sets the push direction, so the result depends on where
        // the player faces.
        player.Launch(player.transform.forward * 300, 8f, false);
        return EffectResponse.Success(request.ID);
    }
}

[Effect("backward")]
public class BackwardEffect(PriroTiaMod mod, NetworkClient client) : Effect(mod, client)
{
    public override EffectResponse Start(EffectRequest request)
    {
        var player = GameHelper.Player;
        if (player == null) return EffectResponse.Retry(request.ID);

        // Negating the forward vector pushes the player backward with the same 300 strength.
        player.Launch(player.transform.forward * -300, 8f, false);
        return EffectResponse.Success(request.ID);
    }
}
