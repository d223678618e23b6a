/*
 * Gives each PriroTia effect code a player-facing title and a one-line summary. A fixed table
 * holds the wording for known codes. Any other code falls back to a title built from the code
 * itself, with no summary.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace PriroTia
{
    /// <summary>
    /// Player-facing title + one-liner for effect codes; unknown codes get a humanized title.
    /// </summary>
    internal static class PriroTiaEffectPresentation
    {
        /// <summary>
        /// Returns false only for a null or empty code; every other code returns true. A listed
        /// code yields its table title and summary. An unlisted code yields a humanized title and
        /// an empty summary, so callers should test the summary, not the return value, to tell the
        /// two apart.
        /// </summary>
        internal static bool TryGet(string code, out string title, out string summary)
        {
            // Both out values start as empty strings, so even the false path never hands callers a
            // null.
            title = "";
            summary = "";
            if (string.IsNullOrEmpty(code))
            {
                return false;
            }

            // The lookup uses the dictionary's default string comparer, which is case-sensitive
            // and ordinal. So "Add_Cash_50" misses the table and falls through to the humanized
            // path.
            if (s_map.TryGetValue(code, out var pair))
            {
                title = pair.Title;
                summary = pair.Summary;
                return true;
            }

            // Example: an unlisted "mystery_event" becomes "Mystery Event" with an empty summary.
            title = Humanize(code);
            summary = "";
            return true;
        }

        /// <summary>
        /// Underscores become spaces, then the current culture's TextInfo capitalizes each word.
        /// Words already all in capitals are left as they are by ToTitleCase, and the result can
        /// vary with the machine's culture. The caller must pass a non-null code, which TryGet
        /// checks first.
        /// </summary>
        private static string Humanize(string code) => CultureInfo.CurrentCulture.TextInfo.ToTitleCase(code.Replace('_', ' '));

        /// <summary>
        /// Maps each effect code to its (Title, Summary) pair. The field sits below the methods,
        /// but as a static initializer it is filled before the first TryGet call reads it. The
        /// table is never written after that.
        /// </summary>
        private static readonly Dictionary<string, (string Title, string Summary)> s_map =
            new Dictionary<string, (string Title, string Summary)>
            {
                // Titles and summaries are shown to players exactly as written; the removal titles
                // use the typographic minus sign. Every code in
                // PriroTiaGlobalHudMirrorCodes.CodesSet has an entry here, so mirrored HUD
                // lines get curated text. A new code only needs an entry when the humanized
                // fallback reads badly.
                ["add_cash_50"] = ("+$50", "Shared cash."),
                ["add_cash_100"] = ("+$100", "Shared cash."),
                ["add_cash_500"] = ("+$500", "Shared cash."),
                ["add_cash_1000"] = ("+$1000", "Shared cash."),
                ["remove_cash_50"] = ("−$50", "Shared cash if affordable."),
                ["remove_cash_100"] = ("−$100", "Shared cash if affordable."),
                ["remove_cash_500"] = ("−$500", "Shared cash if affordable."),
                ["remove_cash_1000"] = ("−$1000", "Shared cash if affordable."),
                ["add_tickets_1"] = ("+1 ticket", "Shared tickets."),
                ["add_tickets_2"] = ("+2 tickets", "Shared tickets."),
                ["add_tickets_5"] = ("+5 tickets", "Shared tickets."),
                ["remove_tickets_1"] = ("−1 ticket", "Shared tickets if possible."),
                ["remove_tickets_2"] = ("−2 tickets", "Shared tickets if possible."),
                ["remove_tickets_5"] = ("−5 tickets", "Shared tickets if possible."),
                ["grant_auxiliary_money"] = ("Auxiliary payout", "Quota-day auxiliary cash (host applies)."),
                ["add_day_time"] = ("+Day time", "Shared day timer."),
                ["remove_day_time"] = ("−Day time", "Shared day timer."),
                ["casino_house_crush"] = ("Cold tables", "Payouts crash toward zero on every table (whole group)."),
                ["casino_hot_table"] = ("Hot tables", "Better table payouts (whole group)."),
                ["casino_maxbet_surge"] = ("Double Cap on Bets", "Doubles max-bet limits on every table (whole group)."),
                ["casino_oops_max_bets"] = ("Oops, all max bets!", "Snaps open tables to max wager (whole group)."),
                ["luck_tipsy_surge"] = ("Tipsy fortune ↑", "Better win slice for you."),
                ["luck_tipsy_hangover"] = ("Tipsy fortune ↓", "Worse win slice for you."),
                ["buff_drink_tipsy"] =
                    ("Drunk", "Drink-style buff on streamer: fortune up, more profit while drunk (includes short wobble voice effect)."),
                ["buff_immunity"] =
                    ("Immunity aura", "Holy Statue–style: block losses for you and nearby players."),
                ["buff_inspiring_melody"] =
                    ("Inspiring melody", "Mic-style buff: profit boost for nearby players while active."),
                ["upgrade_insurance_boost"] = ("Insurance ↑", "Softer losses on payouts."),
                ["upgrade_bonus_draw_boost"] = ("Bonus Draw ↑", "Extra ticket chance on wins."),
                ["upgrade_stakeholder_boost"] = ("Stakeholder ↑", "Stronger drink / tipsy scaling."),
                ["upgrade_gamblers_confidence_nerf"] = ("Confidence ↓", "Small GC tick down."),
                ["upgrade_gamblers_confidence_boost"] = ("Confidence ↑", "Small GC tick up."),
                ["upgrade_reset_run"] = ("Reset upgrades", "Your run upgrades to default."),
                ["reset_balances"] = ("Reset balances", "Money & tickets to defaults."),
                ["player_movement_fast"] = ("Fast movement", "Higher move speed."),
                ["player_movement_slow"] = ("Slow movement", "Lower move speed."),
                ["player_movement_very_slow"] = ("Very slow", "Much lower move speed."),
                ["spawn_bat"] = ("Spawn bat", "Bat pickup in front of you."),
                ["spawn_drink"] = ("Spawn drink", "Drink bottle: tipsy fortune + drunk profit."),
                ["spawn_immunity_cross"] = ("Spawn Holy Statue", "Immunity cross / statue pickup."),
                ["spawn_microphone"] = ("Spawn mic", "Microphone: Inspiring Melody for allies."),
                ["spawn_coordinator"] = ("Spawn coordinator", "Coordinator camera pickup."),
                ["spawn_golden_chip"] = ("Spawn golden chip", "Golden chip pickup."),
                ["spawn_devils_reel"] = ("Spawn Devil's Reel", "Pickup."),
                ["spawn_angels_reel"] = ("Spawn Angel's Reel", "Pickup."),
                ["spawn_time_machine"] = ("Spawn time machine", "Pickup."),
                ["spawn_taser"] = ("Spawn taser", "Pickup."),
                ["spawn_quota_gun"] = ("Spawn quota gun", "Pickup."),
                ["spawn_mystery_box"] = ("Spawn mystery box", "Pickup."),
                ["spawn_upgrade_stakeholder"] = ("Spawn Stakeholder upgrade", "Upgrade pickup."),
                ["spawn_upgrade_insurance"] = ("Spawn Insurance upgrade", "Upgrade pickup."),
                ["spawn_upgrade_bonus_draw"] = ("Spawn Bonus Draw upgrade", "Upgrade pickup."),
                ["spawn_upgrade_gamblers_confidence"] =
                    ("Spawn Gambler's Confidence", "Upgrade pickup near you."),
                ["spawn_holy_statue"] =
                    ("Spawn Holy Statue", "Same immunity-cross pickup as spawn_immunity_cross in this build (catalog id 10)."),
                ["spawn_voice_wand"] =
                    ("Spawn voice wand", "Toy that cycles voice effects while held."),
                ["spawn_gacha_sphere"] =
                    ("Spawn gacha sphere", "Cosmetic capsule (catalog “Cosmetic Item”, id 1)."),
                ["spawn_basketball"] =
                    ("Spawn basketball", "Ball pickup if prefab is registered (e.g. hoop minigame assets loaded)."),
                ["spawn_sledding_frog"] =
                    ("Spawn sledding frog", "Plush from Mirror spawn list or loaded prefab prototypes."),
                ["spawn_bongo"] =
                    ("Spawn bongos", "From spawn prefabs / prototypes when available."),
                ["spawn_dice"] =
                    ("Spawn dice", "From spawn prefabs / prototypes when available."),
                ["spawn_chess_piece"] =
                    ("Spawn chess piece", "From spawn prefabs / prototypes when available."),
                ["spawn_bingbong"] =
                    ("Spawn Bing Bong", "Plush whose name hints match bing/bong in spawn data."),
                ["spawn_debt_bag"] =
                    ("Spawn debt bag", "From DebtBagMachine prefab or spawn list when that scene exists."),
                ["cosmetic_random_piece"] = ("Random cosmetic", "Random piece on you."),
                ["cosmetic_reset_outfit"] = ("Reset outfit", "Default outfit."),
                ["cosmetic_clear_hats"] = ("Clear hats", "Hat slot cleared."),
                ["voice_low"] = ("Low voice effect", "Low pitch on your outgoing voice."),
                ["voice_wobble"] = ("Wobble voice effect", "Wobble filter on your outgoing voice."),
                ["voice_radio"] = ("Radio voice effect", "Radio-style filter on your outgoing voice."),
                ["voice_no_mouth_on"] = ("No-mouth on", "Voice appearance filter on."),
                ["voice_no_mouth_off"] = ("No-mouth off", "Voice appearance filter off."),
                ["voice_reset"] = ("Reset voice effects", "Clear voice filters."),
            };
    }
}
