/*
 * Applies the effect of a shop item that the server spawned for a player. ActivateIfBuffItem
 * chooses a path by runtime type. Drinks run the game's own drink handler through reflection, or a
 * manual fallback. Crosses give every server-side player an immunity area; a coroutine on the mod
 * instance removes it after a fixed time and destroys the cross. Microphones give the holder a
 * melody buff and are destroyed at once. Other item types are left as spawned.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Mirror;
using UnityEngine;

namespace PriroTia;

/// <summary>
/// Item-shop spawns (<see cref="PriroTiaItemNetwork"/> + <see cref="ItemSpawner.RpcGiveItemToPlayer"/>) do not equip
/// items on the holder; invoke supported effects directly when the server has <see cref="PlayerInventory.NetworkHolder"/>.
/// Mirror finishes delivery before our post-spawn hook (see <see cref="PriroTiaItemNetwork"/>), so local buffs/voice match physical pickup.
/// </summary>
internal static class GwyfSpawnedBuffItemActivator
{
    /// <summary>Same aura lifetime as <see cref="Microphone.ServerActivate"/> / <see cref="ImmunityCross.CmdActivateBuff"/> (15s).</summary>
    public const float ImmunityCrossAuraSeconds = 15f;

    public static void ActivateIfBuffItem(Item item)
    {
        // Runs only on the server. On a client, or for a null item, nothing happens and the item
        // stays as spawned.
        if (!NetworkServer.active || item == null)
        {
            return;
        }

        switch (item)
        {
            case Drink drink:
                ActivateDrink(drink);
                return;
            case ImmunityCross cross:
                ActivateImmunityCrossAura(cross, ImmunityCrossAuraSeconds);
                return;
            case Microphone mic:
                ActivateMicrophoneMelodyApproximation(mic, 0.4f, ImmunityCrossAuraSeconds);
                return;
        }
    }

    /// <summary>
    /// Resolved once, when the class is first used. It is null if Drink has no non-public instance
    /// OnDrank, and then drinks go to the fallback.
    /// </summary>
    private static readonly MethodInfo sDrinkOnDrank =
        typeof(Drink).GetMethod("OnDrank", BindingFlags.Instance | BindingFlags.NonPublic);

    private static void ActivateDrink(Drink drink)
    {
        if (sDrinkOnDrank != null)
        {
            // Invoked with no arguments, so OnDrank must stay parameterless. A different signature
            // makes Invoke throw.
            sDrinkOnDrank.Invoke(drink, null);
            return;
        }

        FallbackDrinkOnDrank(drink);
    }

    /// <summary>
    /// If <see cref="Drink.OnDrank"/> is missing after a game update, apply Plush-like strength buff manually (no private methods).
    /// </summary>
    private static void FallbackDrinkOnDrank(Drink drink)
    {
        var holder = drink.NetworkHolder;
        // If the holder, profile, buff or upgrade manager is missing, the fallback returns early
        // and the drink is not destroyed.
        if (holder == null)
        {
            return;
        }

        var profile = holder.GetComponent<PlayerProfile>();
        var buff = holder.GetComponent<PlayerBuff>();
        if (buff == null || profile == null || UpgradeManager.Instance == null)
        {
            return;
        }

        // The strength amount is the holder's PercentStrength upgrade value. For example, an
        // upgrade value of 0.25 applies Strength 0.25 for 30 seconds.
        var percentStrength = UpgradeManager.Instance.GetUpgradeData(
            profile.steamId,
            PlayerUpgradeType.PercentStrength);
        buff.ApplyBuff(PlayerBuffType.Strength, 1f * percentStrength, 30f);
        if (holder.TryGetComponent<PlayerVoiceFX>(out var voiceFx))
        {
            voiceFx.RpcStartTimedVoiceFX(VoipManipulationManager.VoipFX.Drunk, 30f, hasTimer: true);
        }

        drink.DestroyItem();
    }

    private static void ActivateImmunityCrossAura(ImmunityCross cross, float seconds)
    {
        // Takes a snapshot of server-side PlayerBuff components now. Players that appear later
        // never get the area, and the coroutine resets only this same list.
        var targets = new List<PlayerBuff>();
        foreach (var pb in UnityEngine.Object.FindObjectsByType<PlayerBuff>(
                     FindObjectsInactive.Exclude,
                     FindObjectsSortMode.None))
        {
            if (pb && pb.isServer)
            {
                targets.Add(pb);
            }
        }

        // One BuffArea instance is shared by all targets and keyed by the cross. ResetBuffArea
        // later uses that same key to remove it.
        var area = new BuffArea
        {
            Source = cross.transform,
            Range = 500f,
            Amount = 1f,
            IsActive = true
        };

        foreach (var pb in targets)
        {
            pb.SetBuffArea(PlayerBuffType.Immunity, cross, area);
        }

        // The coroutine runs on the mod instance, so its timer is independent of the cross object.
        PriroTiaMod.Instance.StartCoroutine(ClearImmunityCrossAuraAndConsume(cross, targets, seconds));
    }

    /// <summary>0.4 is the default melody bump used in <see cref="Microphone"/> (single holder only in approximation).</summary>
    private static void ActivateMicrophoneMelodyApproximation(Microphone mic, float melodyDelta, float seconds)
    {
        var holder = mic.NetworkHolder;
        var buff = holder != null ? holder.GetComponent<PlayerBuff>() : null;
        // The buff is applied only when the holder's PlayerBuff is the server instance. The
        // microphone is destroyed in every case, even when no buff was applied.
        if (buff != null && buff.isServer)
        {
            buff.ApplyBuff(PlayerBuffType.InspiringMelody, melodyDelta, seconds);
            GameStateManager.LogPriroTia(
                $"Item: microphone spawned then removed — approx InspiringMelody +{melodyDelta} ({seconds}s) on holder only (real mic uses charge + proximity).");
        }

        mic.DestroyItem();
    }

    private static IEnumerator ClearImmunityCrossAuraAndConsume(ImmunityCross cross, List<PlayerBuff> targets, float wait)
    {
        yield return new WaitForSeconds(wait);
        // After the wait, a cross that Unity has already destroyed compares equal to null, and the
        // coroutine ends there without touching the targets.
        if (cross == null)
        {
            yield break;
        }

        foreach (var pb in targets)
        {
            // Targets destroyed during the wait are skipped.
            if (pb)
            {
                pb.ResetBuffArea(PlayerBuffType.Immunity, cross);
            }
        }

        cross.DestroyItem();
    }
}
