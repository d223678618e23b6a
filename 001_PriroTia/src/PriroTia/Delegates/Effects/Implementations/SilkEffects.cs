/*
 * Adds or removes silk in fixed steps taken from the effect code, bounded by playerData.silkMax
 * when adding. Start parses the amount, changes playerData.silk and raises SilkCursedUpdate. It
 * then adds the amount to a per-viewer running total that the message shows. That total sits in a
 * static dictionary, also exposed as PriroTiaMod.silkCumulativeAmounts and shared across
 * instances, and Stop resets the viewer's entry to zero. Additions are clamped to the maximum.
 * Removals fail when silk is already zero or the result would be negative.
 */
using System;
using System.Collections.Generic;
using ConnectorLib.JSON;
using UnityEngine;
using PriroTia;

namespace PriroTia.Delegates.Effects.Implementations
{
    [Effect(new[] { "add_silk_5", "add_silk_10", "add_silk_20", "remove_silk_5", "remove_silk_10", "remove_silk_20" }, true)]
    public class SilkEffects : Effect
    {
        private HeroController heroController;
        private bool wasApplied = false;
        // Keyed by viewer. Adding and removing both raise the total, because the amount is always
        // positive.
        private static Dictionary<string, int> cumulativeAmounts = new Dictionary<string, int>();

        // Runs before the type is first used, so the mod and this class share the same dictionary.
        static SilkEffects()
        {
            PriroTiaMod.silkCumulativeAmounts = cumulativeAmounts;
        }

        public SilkEffects(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request)
        {
            try
            {
                heroController = HeroController.instance;
                if (heroController == null)
                {
                    return EffectResponse.Retry(request.ID);
                }

                var playerData = heroController.playerData;
                if (playerData == null)
                {
                    return EffectResponse.Retry(request.ID);
                }

                int amount = ParseAmountFromCode(request.code);
                // Any other prefix, including "remove_", takes the removal branch.
                bool isAdding = request.code.StartsWith("add_");
                
                if (isAdding)
                {
                    int currentSilk = playerData.silk;
                    int maxSilk = playerData.silkMax;
                    int newAmount = currentSilk + amount;
                    
                    // Example: with silk at 15 of 18 and add_silk_10, silk is set to 18. If silk
                    // is already at 18, the request fails without raising the event.
                    if (newAmount > maxSilk)
                    {
                        int actualAmount = maxSilk - currentSilk;
                        if (actualAmount <= 0)
                        {
                            PriroTiaMod.LogDebug($"Cannot add silk - already at max ({currentSilk}/{maxSilk})");
                            return EffectResponse.Failure(request.ID, "Already at maximum silk.");
                        }
                        
                        playerData.silk = maxSilk;
                        int actualIncrease = actualAmount;
                        amount = actualAmount;
                        
                        PriroTiaMod.LogDebug($"Added {actualIncrease} silk (capped at max)! Total: {playerData.silk}/{maxSilk}");
                    }
                    else
                    {
                        playerData.silk = newAmount;
                        PriroTiaMod.LogDebug($"Added {amount} silk! Total: {playerData.silk}/{maxSilk}");
                    }
                }
                else
                {
                    int currentSilk = playerData.silk;
                    int newAmount = currentSilk - amount;
                    
                    // Zero silk, or less silk than the amount, is refused before anything is
                    // written.
                    if (currentSilk == 0)
                    {
                        return EffectResponse.Failure(request.ID, "No silk to remove.");
                    }
                    else if (newAmount < 0)
                    {
                        return EffectResponse.Failure(request.ID, "Not enough silk to remove.");
                    }
                    
                    playerData.silk = newAmount;
                }

                // Raised only after a successful change, so SilkCursedUpdate listeners see the new
                // value.
                EventRegister.SendEvent(EventRegisterEvents.SilkCursedUpdate);

                // Failures return earlier, so only applied requests count toward the viewer's
                // total.
                if (!cumulativeAmounts.ContainsKey(request.viewer))
                    cumulativeAmounts[request.viewer] = 0;
                cumulativeAmounts[request.viewer] += amount;

                string action = isAdding ? "gave" : "took";
                string actionColor = isAdding ? "#90EE90" : "#FF6B6B";
                string statColor = isAdding ? "#32CD32" : "#FF4500";

                PriroTiaMod.ShowMsg(request.viewer,
                    $"<color={actionColor}>{{viewer}}</color> <color={statColor}>{action}</color> <color=#FFFFFF>you</color> <color=#FFD93D>{cumulativeAmounts[request.viewer]} silk</color>!",
                    "silk_effect");

                wasApplied = true;
                return EffectResponse.Success(request.ID);
            }
            catch (Exception ex)
            {
                PriroTiaMod.Instance.Logger.LogError($"Silk Effect Error: {ex}");
                return EffectResponse.Retry(request.ID);
            }
        }
        
        public override EffectResponse Stop(EffectRequest request)
        {
            try
            {
                // Resets the entry rather than removing it; an unknown viewer is ignored.
                if (cumulativeAmounts.ContainsKey(request.viewer))
                    cumulativeAmounts[request.viewer] = 0;
                return EffectResponse.Finished(request.ID);
            }
            catch (Exception ex)
            {
                PriroTiaMod.Instance.Logger.LogError($"Silk Effect Stop Error: {ex}");
                return EffectResponse.Finished(request.ID);
            }
        }

        private int ParseAmountFromCode(string code)
        {
            // Example: "remove_silk_20" splits into remove, silk and 20, and 20 is returned. The
            // switch is only a fallback, and unknown codes default to 5, unlike the shard effect's
            // 1.
            var parts = code.Split('_');
            if (parts.Length >= 3 && int.TryParse(parts[2], out int amount))
            {
                return amount;
            }
            
            switch (code)
            {
                case "add_silk_5":
                case "remove_silk_5":
                    return 5;
                case "add_silk_10":
                case "remove_silk_10":
                    return 10;
                case "add_silk_20":
                case "remove_silk_20":
                    return 20;
                default:
                    return 5;
            }
        }
    }
}
