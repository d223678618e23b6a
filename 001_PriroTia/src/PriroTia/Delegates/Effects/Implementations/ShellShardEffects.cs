/*
 * Adds or removes shell shards in fixed steps taken from the effect code, staying between zero and
 * the game's shard currency cap. Start parses the amount, changes playerData.ShellShards and
 * raises ItemCollected. It then adds the amount to a per-viewer running total that the message
 * shows. That total lives in a static dictionary, also exposed as
 * PriroTiaMod.shellShardCumulativeAmounts, so it is shared across instances, and Stop resets
 * the viewer's total to zero. Additions are clamped to the cap, but a removal that would go below
 * zero is refused.
 */
using System;
using System.Collections.Generic;
using ConnectorLib.JSON;
using UnityEngine;
using PriroTia;

namespace PriroTia.Delegates.Effects.Implementations
{
    [Effect(new[] { "add_shell_10", "add_shell_50", "add_shell_100", "remove_shell_10", "remove_shell_50", "remove_shell_100" }, true)]
    public class ShellShardEffects : Effect
    {
        private HeroController heroController;
        private bool wasApplied = false;
        // Keyed by viewer name. Add and remove requests both raise the total, because the amount
        // is always positive.
        private static Dictionary<string, int> cumulativeAmounts = new Dictionary<string, int>();

        // Runs once before the type is first used, so the mod's static field and this one refer to
        // the same dictionary.
        static ShellShardEffects()
        {
            PriroTiaMod.shellShardCumulativeAmounts = cumulativeAmounts;
        }

        public ShellShardEffects(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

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
                // Any code not starting with "add_" is treated as a removal.
                bool isAdding = request.code.StartsWith("add_");
                
                if (isAdding)
                {
                    int currentShells = playerData.ShellShards;
                    int maxShells = GlobalSettings.Gameplay.GetCurrencyCap(CurrencyType.Shard);
                    int newAmount = currentShells + amount;
                    
                    // Example: with 380 shards, a cap of 400 and add_shell_50, the count is set to
                    // 400, an actual gain of 20. If the count is already at 400, the request
                    // fails.
                    if (newAmount > maxShells)
                    {
                        int actualAmount = maxShells - currentShells;
                        if (actualAmount <= 0)
                        {
                            PriroTiaMod.LogDebug($"Cannot add shell shards - already at cap ({currentShells}/{maxShells})");
                            return EffectResponse.Failure(request.ID, "Already at maximum shell shards.");
                        }
                        
                        playerData.ShellShards = maxShells;
                        int actualIncrease = actualAmount;
                        amount = actualAmount;
                        
                        PriroTiaMod.LogDebug($"Added {actualIncrease} shell shards (capped at max)! Total: {playerData.ShellShards}/{maxShells}");
                    }
                    else
                    {
                        playerData.ShellShards = newAmount;
                        PriroTiaMod.LogDebug($"Added {amount} shell shards! Total: {playerData.ShellShards}/{maxShells}");
                    }
                }
                else
                {
                    int currentShells = playerData.ShellShards;
                    int newAmount = currentShells - amount;
                    
                    // Example: with 30 shards, remove_shell_50 gives -20, so nothing changes and
                    // the request fails. The viewer's total is not touched.
                    if (newAmount < 0)
                    {
                        PriroTiaMod.LogDebug($"Cannot remove {amount} shell shards - would go below 0 (current: {currentShells})");
                        return EffectResponse.Failure(request.ID, "Not enough shell shards to remove.");
                    }
                    
                    playerData.ShellShards = newAmount;
                    PriroTiaMod.LogDebug($"Removed {amount} shell shards! Total: {playerData.ShellShards}");
                }

                EventRegister.SendEvent(EventRegisterEvents.ItemCollected);

                // Reached only after a successful change, since failures return earlier.
                if (!cumulativeAmounts.ContainsKey(request.viewer))
                    cumulativeAmounts[request.viewer] = 0;
                // Example: two add_shell_10 requests from one viewer show 10, then 20.
                cumulativeAmounts[request.viewer] += amount;

                string action = isAdding ? "gave" : "took";
                string actionColor = isAdding ? "#90EE90" : "#FF6B6B";
                string statColor = isAdding ? "#32CD32" : "#FF4500";

                PriroTiaMod.ShowMsg(request.viewer,
                    $"<color={actionColor}>{{viewer}}</color> <color={statColor}>{action}</color> <color=#FFFFFF>you</color> <color=#FFD93D>{cumulativeAmounts[request.viewer]} shell shards</color>!",
                    "shellshard_effect");

                wasApplied = true;
                return EffectResponse.Success(request.ID);
            }
            catch (Exception ex)
            {
                PriroTiaMod.Instance.Logger.LogError($"Shell Shard Effect Error: {ex}");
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
                PriroTiaMod.Instance.Logger.LogError($"Shell Shard Effect Stop Error: {ex}");
                return EffectResponse.Finished(request.ID);
            }
        }

        private int ParseAmountFromCode(string code)
        {
            // Example: "add_shell_50" splits into add, shell and 50, and 50 is returned. The
            // switch below is reached only when the third part is not an integer, and unknown
            // codes yield 1.
            var parts = code.Split('_');
            if (parts.Length >= 3 && int.TryParse(parts[2], out int amount))
            {
                return amount;
            }
            
            switch (code)
            {
                case "add_shell_10":
                case "remove_shell_10":
                    return 10;
                case "add_shell_50":
                case "remove_shell_50":
                    return 50;
                case "add_shell_100":
                case "remove_shell_100":
                    return 100;
                default:
                    return 1;
            }
        }
    }
}
