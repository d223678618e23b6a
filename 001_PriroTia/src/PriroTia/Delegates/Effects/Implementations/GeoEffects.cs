/*
 * Adds or removes a fixed amount of the player's currency (PlayerData.geo) as a one-shot effect,
 * taking the amount from the last part of the effect code. Additions are clamped to the game's
 * currency cap, and removals that would go below zero are refused. Each success adds the amount to
 * a per-viewer running tally held in a static dictionary shared with PriroTiaMod, and the
 * on-screen message shows that tally. Stop sets the viewer's tally back to zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ConnectorLib.JSON;
using PriroTia.Utilities;
using GlobalEnums;
using HutongGames.PlayMaker;
using UnityEngine;

namespace PriroTia.Delegates.Effects.Implementations
{
    [Effect(new string[] {
        "add_geo_100", "add_geo_500", "add_geo_1000",
        "remove_geo_100", "remove_geo_500", "remove_geo_1000"
    }, true)]
    public class GeoEffects : Effect
    {
        private HeroController? heroController;
        private bool wasApplied =  false;
        // Static, so one tally per viewer name is kept across all instances and all six codes;
        // additions and removals both increase it.
        private static Dictionary<string, int> cumulativeAmounts = new Dictionary<string, int>();

        static GeoEffects()
        {
            // Runs once, before the class is first used, and hands PriroTiaMod this same
            // dictionary object so that both sides read and reset one set of tallies.
            PriroTiaMod.geoCumulativeAmounts = cumulativeAmounts;
        }

        public GeoEffects(PriroTiaMod mod, NetworkClient client) : base(mod, client)
        {
        }

        public override EffectResponse Start(EffectRequest request)
        {
            try
            {
                heroController = HeroController.instance;
                if (heroController == null)
                    return EffectResponse.Retry(request.ID);

                PlayerData? playerData = heroController.playerData;
                if (playerData == null)
                    return EffectResponse.Retry(request.ID);

                int amount = ParseAmountFromCode(request.code);
                // Any code that does not start with add_ is treated as a removal.
                bool isAdding = request.code.StartsWith("add_");

                if (isAdding)
                {
                    int currentGeo = playerData.geo;
                    int maxGeo = GlobalSettings.Gameplay.GetCurrencyCap(CurrencyType.Money);
                    int newTotal = currentGeo + amount;
                    
                    // Example, with a cap of 1000: geo 800 plus 500 gives 1300, which is over the
                    // cap, so geo is set to 1000 and 200 is logged as added; with geo already at
                    // 1000 the room is 0 and the request fails.
                    if (newTotal > maxGeo)
                    {
                        int actualAdded = maxGeo - currentGeo;
                        if (actualAdded <= 0)
                        {
                            PriroTiaMod.LogDebug($"Cannot add geo - already at cap ({currentGeo}/{maxGeo})");
                            return EffectResponse.Failure(request.ID, "Already at maximum geo.");
                        }
                        
                        playerData.geo = maxGeo;
                        amount = actualAdded;
                        PriroTiaMod.LogDebug($"Added {actualAdded} geo (capped at max)! Total: {playerData.geo}/{maxGeo}");
                    }
                    else
                    {
                        playerData.geo = newTotal;
                        PriroTiaMod.LogDebug($"Added {amount} geo! Total: {playerData.geo}/{maxGeo}");
                    }
                }
                else
                {
                    int currentGeo = playerData.geo;
                    int newTotal = currentGeo - amount;

                    // Removal is all-or-nothing: with 300 geo, removing 500 gives -200, so the
                    // request fails and geo stays unchanged instead of taking what is there.
                    if (newTotal < 0)
                    {
                        PriroTiaMod.LogDebug($"Cannot remove {amount} geo - would go below 0 (current: {currentGeo})");
                        return EffectResponse.Failure(request.ID, "Not enough geo to remove.");
                    }

                    playerData.geo = newTotal;
                    PriroTiaMod.LogDebug($"Removed {amount} geo! Total: {playerData.geo}");
                }

                // Raises the game's item-collected event once the balance has changed.
                EventRegister.SendEvent(EventRegisterEvents.ItemCollected, null);
                // A viewer seen for the first time gets a zero entry, so the += below has a key to
                // update.
                if (!cumulativeAmounts.ContainsKey(request.viewer))
                {
                    cumulativeAmounts[request.viewer] = 0;
                }
                cumulativeAmounts[request.viewer] += amount;
                
                string action = isAdding ? "gave" : "took";
                string colorName = isAdding ? "#90EE90" : "#FF6B6B";
                string colorActionName = isAdding ? "#32CD32" : "#FF4500";
                PriroTiaMod.ShowMsg(request.viewer, $"<color={colorName}>{{viewer}}</color> <color={colorActionName}>{action}</color> <color=#FFFFFF>you</color> <color=#FFD93D>{cumulativeAmounts[request.viewer]} Rosary</color>!", "geo_effect");
                wasApplied = true;
                return EffectResponse.Success(request.ID);
            }
            catch (Exception ex)
            {
                PriroTiaMod.Instance.Logger.LogError($"Rosary Effect Error: {ex}");
                return EffectResponse.Retry(request.ID);
            }
        }

        public override EffectResponse Stop(EffectRequest request)
        {
            try
            {
                if (cumulativeAmounts.ContainsKey(request.viewer))
                {
                    cumulativeAmounts[request.viewer] = 0;
                }
                return EffectResponse.Finished(request.ID);
            }
            catch (Exception ex)
            {
                PriroTiaMod.Instance.Logger.LogError($"Geo Effect Stop Error: {ex}");
                return EffectResponse.Finished(request.ID);
            }
        }

        // Splitting add_geo_500 on underscores gives add, geo and 500, and the third part parses
        // to 500. The switch runs only when that parse fails, and unknown codes fall back to 100.
        private int ParseAmountFromCode(string code)
        {
            // Extract amount from codes like "add_geo_100", "remove_geo_500"
            string[] parts = code.Split('_');
            if (parts.Length >= 3 && int.TryParse(parts[2], out int amount))
            {
                return amount;
            }
            
            // Fallback: map common codes directly
            return code switch
            {
                "add_geo_100" or "remove_geo_100" => 100,
                "add_geo_500" or "remove_geo_500" => 500,
                "add_geo_1000" or "remove_geo_1000" => 1000,
                _ => 100 // Default fallback
            };
        }
    }
}
