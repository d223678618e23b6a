/*
 * Maps each spawn trigger code to an item kind and spawns that item near the local streamer. Start
 * looks the code up in a fixed ordinal table and hands the kind to GwyfItemSpawnHelper to do the
 * spawn. Only after a successful spawn does it ask the helper again for the catalog entry, so the
 * log line can name the item. An unknown code fails as unavailable, and a spawn that fails for any
 * reason fails as failed, with the helper's error text written to the mod log when it gives one.
 * The table and the attribute list above must name the same codes.
 */
using System;
using System.Collections.Generic;
using ConnectorLib.JSON;
using UnityEngine;

namespace PriroTia.Delegates.Effects.Implementations;

/// <summary>
/// Spawn trigger codes (each dictionary key is sent as the CC effect <c>code</c>).
/// </summary>
[EffectAttribute("spawn_coordinator", true)]
[EffectAttribute("spawn_golden_chip", true)]
[EffectAttribute("spawn_devils_reel", true)]
[EffectAttribute("spawn_angels_reel", true)]
[EffectAttribute("spawn_time_machine", true)]
[EffectAttribute("spawn_taser", true)]
[EffectAttribute("spawn_quota_gun", true)]
[EffectAttribute("spawn_mystery_box", true)]
[EffectAttribute("spawn_upgrade_stakeholder", true)]
[EffectAttribute("spawn_upgrade_insurance", true)]
[EffectAttribute("spawn_upgrade_bonus_draw", true)]
[EffectAttribute("spawn_upgrade_gamblers_confidence", true)]
[EffectAttribute("spawn_holy_statue", true)]
[EffectAttribute("spawn_voice_wand", true)]
[EffectAttribute("spawn_gacha_sphere", true)]
[EffectAttribute("spawn_basketball", true)]
[EffectAttribute("spawn_sledding_frog", true)]
[EffectAttribute("spawn_bongo", true)]
[EffectAttribute("spawn_dice", true)]
[EffectAttribute("spawn_chess_piece", true)]
[EffectAttribute("spawn_bingbong", true)]
[EffectAttribute("spawn_debt_bag", true)]
public class ItemSpawnNearCatalogExtraMe : Effect
{
    /// <summary>
    /// Codes are matched with ordinal, case-sensitive comparison, so "Spawn_Dice" finds no entry.
    /// Every key here also appears as an attribute on the class; a code added in only one place is
    /// either never routed here or routed here and rejected as unavailable.
    /// </summary>
    private static readonly Dictionary<string, PriroTiaSpawnItemKind> s_codeToKind =
        new Dictionary<string, PriroTiaSpawnItemKind>(StringComparer.Ordinal)
        {
            ["spawn_coordinator"] = PriroTiaSpawnItemKind.CoordinatorCamera,
            ["spawn_golden_chip"] = PriroTiaSpawnItemKind.GoldenChip,
            ["spawn_devils_reel"] = PriroTiaSpawnItemKind.DevilsReel,
            ["spawn_angels_reel"] = PriroTiaSpawnItemKind.AngelsReel,
            ["spawn_time_machine"] = PriroTiaSpawnItemKind.TimeMachine,
            ["spawn_taser"] = PriroTiaSpawnItemKind.Taser,
            ["spawn_quota_gun"] = PriroTiaSpawnItemKind.QuotaGun,
            ["spawn_mystery_box"] = PriroTiaSpawnItemKind.MysteryBox,
            ["spawn_upgrade_stakeholder"] = PriroTiaSpawnItemKind.UpgradeStakeholder,
            ["spawn_upgrade_insurance"] = PriroTiaSpawnItemKind.UpgradeInsurance,
            ["spawn_upgrade_bonus_draw"] = PriroTiaSpawnItemKind.UpgradeBonusDraw,
            ["spawn_upgrade_gamblers_confidence"] = PriroTiaSpawnItemKind.UpgradeGamblersConfidence,
            ["spawn_holy_statue"] = PriroTiaSpawnItemKind.HolyStatue,
            ["spawn_voice_wand"] = PriroTiaSpawnItemKind.VoiceWand,
            ["spawn_gacha_sphere"] = PriroTiaSpawnItemKind.GachaSphere,
            ["spawn_basketball"] = PriroTiaSpawnItemKind.Basketball,
            ["spawn_sledding_frog"] = PriroTiaSpawnItemKind.SleddingFrog,
            ["spawn_bongo"] = PriroTiaSpawnItemKind.Bongo,
            ["spawn_dice"] = PriroTiaSpawnItemKind.Dice,
            ["spawn_chess_piece"] = PriroTiaSpawnItemKind.ChessPiece,
            ["spawn_bingbong"] = PriroTiaSpawnItemKind.BingBong,
            ["spawn_debt_bag"] = PriroTiaSpawnItemKind.DebtBag
        };

    public ItemSpawnNearCatalogExtraMe(PriroTiaMod mod, NetworkClient client) : base(mod, client)
    {
    }

    public override EffectResponse Start(EffectRequest request)
    {
        // A null code becomes the empty string, because TryGetValue throws on a null key; the
        // empty string simply misses and the request fails as unavailable.
        var code = request.code ?? string.Empty;
        if (!s_codeToKind.TryGetValue(code, out var kind))
        {
            return EffectResponse.Failure(request.ID, StandardErrors.Unavailable);
        }

        // The spawned object handed back by the helper is discarded; only the success flag and the
        // error text are used.
        if (!GwyfItemSpawnHelper.TrySpawnByKindNearLocalStreamer(kind, out _, out var err))
        {
            // The helper may fail without a message, so the warning is written only when it gave
            // text; the response sent back is the same either way.
            if (!string.IsNullOrEmpty(err))
            {
                PriroTiaMod.Instance!.Logger!.LogWarning(err);
            }

            return EffectResponse.Failure(request.ID, StandardErrors.Failed);
        }

        // This lookup exists only for the log label. A kind with no catalog entry still counts as
        // spawned and is logged from its enum name, for example "off-catalog Bingbong".
        var def = GwyfItemSpawnHelper.ResolveSpawnable(kind);
        var label = def != null ? def.spawnableName : $"off-catalog {kind}";
        GameStateManager.LogPriroTia($"Item: spawned '{label}' nearby ({code}).");

        return EffectResponse.Success(request.ID);
    }
}
