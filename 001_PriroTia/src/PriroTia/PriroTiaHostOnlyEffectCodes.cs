/*
 * Lists the effect codes that change host-owned state and must be relayed from clients; CodesSet
 * gives ordinal, case-sensitive lookup over the same strings.
 */
using System;
using System.Collections.Generic;

namespace PriroTia;

/// <summary>
/// Effects that mutate host-authoritative state.
/// </summary>
internal static class PriroTiaHostOnlyEffectCodes
{
    internal static readonly string[] Codes =
    {
        "add_day_time",
        "remove_day_time",
        "grant_auxiliary_money",
        "casino_house_crush",
        "casino_hot_table",
        "casino_maxbet_surge",
        "casino_oops_max_bets",
    };

    internal static readonly HashSet<string> CodesSet = new(Codes, StringComparer.Ordinal);
}
