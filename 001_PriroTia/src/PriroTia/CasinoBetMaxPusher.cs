/*
 * Sets casino tables on the server to the largest bet the host can afford, clamped to each table's
 * limits. PushAllTablesToAffordableMax reads the balance once and hands it to
 * TryPushSingleTableToAffordableMax for every table in the scene. That same method is also called
 * for a single table after a bet change. Ordinary tables get the amount typed through the keypad's
 * private input method, falling back to a direct server set. Roulette instead has its per-area bet
 * dictionary rewritten by reflection. Nothing happens unless a Mirror server is active.
 */
using System.Collections.Generic;
using System.Reflection;
using Mirror;
using UnityEngine;

namespace PriroTia;

/// <summary>
/// Server-side: push a feasible max-bet request through the same keypad path as the UI.
/// </summary>
internal static class CasinoBetMaxPusher
{
    /// <summary>
    /// Private betting flag read by reflection. It is null when the type has no such field, and
    /// ReadCanBet handles that case.
    /// </summary>
    private static readonly FieldInfo s_canBetField =
        typeof(GameBase).GetField("canBet", BindingFlags.Instance | BindingFlags.NonPublic);

    /// <summary>
    /// Without the field, a table counts as open whenever no round is playing. A null or non-bool
    /// value reads as closed.
    /// </summary>
    private static bool ReadCanBet(GameBase gb)
    {
        if (s_canBetField == null)
            return !gb.isPlaying;
        object? val = s_canBetField.GetValue(gb);
        return val is bool b && b;
    }

    /// <summary>
    /// Returns how many tables were given a new bet. It returns 0 when not running as server or
    /// when no money manager exists.
    /// </summary>
    public static int PushAllTablesToAffordableMax()
    {
        if (!NetworkServer.active)
        {
            return 0;
        }

        MoneyManager? mm = Extensions.NetworkSingleton<MoneyManager>.Instance;
        if (mm == null)
        {
            return 0;
        }

        // The balance is read once, so every table is sized against the full amount, not what the
        // others leave: with 100 and three tables whose max is 500, each targets 100.
        BigNumber balance = mm.balance;
        int pushed = 0;
        GameBase[] tables = CasinoTimedOdds.FindAllGameBasesInScene();
        foreach (GameBase gb in tables)
        {
            if (TryPushSingleTableToAffordableMax(gb, balance))
            {
                pushed++;
            }
        }

        return pushed;
    }

    internal static bool TryPushSingleTableToAffordableMax(GameBase gb, BigNumber? balanceOverride = null)
    {
        // gb == null catches a C# null; !gb catches a destroyed Unity object.
        if (!NetworkServer.active || gb == null || !gb)
        {
            return false;
        }

        if (gb.Keypad == null)
        {
            return false;
        }

        MoneyManager? mm = Extensions.NetworkSingleton<MoneyManager>.Instance;
        if (mm == null)
        {
            return false;
        }

        BigNumber balance = balanceOverride ?? mm.balance;
        // Bets change only while the table accepts them and no round runs, so a stake in play is
        // never touched.
        if (!ReadCanBet(gb) || gb.isPlaying)
        {
            return false;
        }

        // Roulette spreads its stake over areas, so it takes its own path.
        if (gb is Roulette roulette)
        {
            return TryPushRoulette(roulette, balance);
        }

        BigNumber maxBet = gb.MaxBet;
        BigNumber minBet = gb.MinBet;
        // Inverted limits leave no valid amount, so the table is skipped.
        if (maxBet < minBet)
        {
            return false;
        }

        // The balance is clamped into the table's range. With min 10 and max 500, a balance of 120
        // gives 120, 5 gives 10 (the minimum even above the balance), and 900 gives 500.
        BigNumber target = BigNumber.Min(maxBet, BigNumber.Max(minBet, balance));
        // An applied golden chip always takes the full maximum, whatever the balance.
        if (gb.isGoldenChipApplied)
        {
            target = maxBet;
        }

        // An unchanged bet returns false, so the count only covers tables whose bet changes.
        if (target == gb.currentBet)
        {
            return false;
        }

        TryApplyBetThroughKeypad(gb, target);
        // True means the set was issued, not that the keypad accepted it.
        return true;
    }

    private static void TryApplyBetThroughKeypad(GameBase gb, BigNumber target)
    {
        // The keypad method is private and found by reflection. When it is missing, the bet goes
        // straight to ServerSetBet.
        if (gb.Keypad != null && sKeypadApplyInput != null)
        {
            _ = sKeypadApplyInput.Invoke(gb.Keypad, new object[] { target.ToKeypadString(), false });
        }
        else
        {
            gb.ServerSetBet(target);
        }
    }

    /// <summary>
    /// These private roulette members are the bet per area name, the area buttons, and the method
    /// that shows the total bet.
    /// </summary>
    private static readonly FieldInfo? sRouletteBets =
        typeof(Roulette).GetField("_bets", BindingFlags.Instance | BindingFlags.NonPublic);

    private static readonly FieldInfo? sRouletteButtons =
        typeof(Roulette).GetField("buttons", BindingFlags.Instance | BindingFlags.NonPublic);

    private static readonly MethodInfo? sRouletteRpcTotalText =
        typeof(Roulette).GetMethod("RpcSetTotalBetText", BindingFlags.Instance | BindingFlags.NonPublic);

    private static bool TryPushRoulette(Roulette r, BigNumber balance)
    {
        // The buttons field is optional. Without it the bet still lands in the dictionary; only
        // the button refresh is skipped.
        if (sRouletteBets == null || sRouletteRpcTotalText == null)
        {
            return false;
        }

        BigNumber maxBet = r.MaxBet;
        BigNumber minBet = r.MinBet;
        if (maxBet < minBet)
        {
            return false;
        }

        BigNumber target = BigNumber.Min(maxBet, BigNumber.Max(minBet, balance));
        if (r.isGoldenChipApplied)
        {
            target = maxBet;
        }

        // The current stake is the sum over all areas, and that sum is compared with the target
        // instead of currentBet.
        Dictionary<string, BigNumber> bets = (Dictionary<string, BigNumber>)sRouletteBets.GetValue(r);
        BigNumber area = BigNumber.Zero;
        foreach (BigNumber v in bets.Values)
        {
            area += v;
        }

        if (area == target)
        {
            return false;
        }

        // All areas are cleared and the whole target goes on one area. That area is the first
        // button's name, or the literal default when none is available.
        bets.Clear();
        RouletteButton[]? buttons = sRouletteButtons?.GetValue(r) as RouletteButton[];
        string name = "Red";
        if (buttons != null && buttons.Length > 0 && !string.IsNullOrEmpty(buttons[0].name))
        {
            name = buttons[0].name;
        }

        bets[name] = target;

        // Sets the server bet and the total text, then refreshes every button. All buttons get
        // zero except the chosen area, so none keeps an amount from the cleared areas.
        r.ServerSetBet(target);
        _ = sRouletteRpcTotalText.Invoke(r, new object[] { MoneyFormatter.FormatWithDollar(target, false) });
        if (buttons != null)
        {
            foreach (RouletteButton b in buttons)
            {
                if (b == null)
                {
                    continue;
                }

                BigNumber amount = bets.TryGetValue(b.name, out BigNumber tb) ? tb : BigNumber.Zero;
                b.ServerSetBets(r.MaxBet, amount);
            }
        }

        return true;
    }

    /// <summary>
    /// Looked up once. TryApplyBetThroughKeypad falls back to ServerSetBet while it is null.
    /// </summary>
    private static readonly MethodInfo? sKeypadApplyInput =
        typeof(Keypad).GetMethod("ApplyInput", BindingFlags.Instance | BindingFlags.NonPublic);
}
