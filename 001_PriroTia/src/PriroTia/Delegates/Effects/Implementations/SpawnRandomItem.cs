using ConnectorLib.JSON;
using PriroTia.Network;

namespace PriroTia.Delegates.Effects.Implementations
{
    /// <summary>
    /// Matches the plain random code and any code beginning with "spawnItem_", which is why the
    /// code is parsed below instead of compared to a fixed list.
    /// </summary>
    [Effect(new[] { "spawnRandomItem", "spawnItem_.*" })]
    public class SpawnRandomItem(PriroTiaMod mod, NetworkClient client) : Effect(mod, client)
    {
        public override EffectResponse Start(EffectRequest request)
        {
            string effectCode = request.code;
            Mod.Logger?.Msg($"[SpawnRandomItem] Start called with effectCode: '{effectCode}'");

            // Extract the item ID from the effect code (format: spawnItem_{itemId})
            int? itemId = ExtractItemIdFromEffectCode(effectCode);
            Mod.Logger?.Msg($"[SpawnRandomItem] Extracted itemId: {(itemId.HasValue ? itemId.Value.ToString() : "null")}");
            
            // A null ID means either the plain random code or a "spawnItem_" code that failed to
            // parse. Only the exact "spawnRandomItem" falls back to the random spawn; every other
            // unparsed code fails.
            if (!itemId.HasValue)
            {
                // If no item ID is found, fall back to the original random spawn behavior
                if (effectCode == "spawnRandomItem")
                {
                    Mod.Logger?.Msg("[SpawnRandomItem] No item ID found, using random item spawn");
                    return ClientHostCommunication.HandleClientHostSpawnRequest(request, effectCode,
                        (req) => EffectExecutor.ExecuteSpawnRandomItem(req, Mod.Logger, 1),
                        null, null);
                }
                else
                {
                    Mod.Logger?.Error($"[SpawnRandomItem] Failed to extract item ID from effectCode: '{effectCode}'");
                    return EffectResponse.Failure(request.ID);
                }
            }

            // Use client/host communication to spawn the specific item
            Mod.Logger?.Msg($"[SpawnRandomItem] Spawning item with ID: {itemId.Value}");
            // The parsed ID goes both to the executor and to the routing call, so host and client
            // act on the same item.
            return ClientHostCommunication.HandleClientHostSpawnRequest(request, effectCode,
                (req) => EffectExecutor.ExecuteSpawnRandomItem(req, Mod.Logger, itemId.Value),
                itemId, null);
        }
        
        /// <summary>
        /// Extracts the item ID from an effect code in the format "spawnItem_{itemId}"
        /// </summary>
        /// <param name="effectCode">The effect code to parse</param>
        /// <returns>The item ID if found and valid, null otherwise</returns>
        private int? ExtractItemIdFromEffectCode(string effectCode)
        {
            Mod.Logger?.Msg($"[SpawnRandomItem] ExtractItemIdFromEffectCode called with effectCode: '{effectCode}'");
            
            if (string.IsNullOrEmpty(effectCode))
            {
                Mod.Logger?.Error("[SpawnRandomItem] Effect code is null or empty");
                return null;
            }

            // Check for the basic spawnRandomItem code (no specific item)
            if (effectCode == "spawnRandomItem")
            {
                Mod.Logger?.Msg("[SpawnRandomItem] Effect code is 'spawnRandomItem', no ID to extract");
                return null;
            }

            // Split the effect code by underscore and get the last part as the item ID
            var parts = effectCode.Split('_');
            Mod.Logger?.Msg($"[SpawnRandomItem] Split effect code into {parts.Length} parts: [{string.Join(", ", parts)}]");
            
            // A code with no underscore stays one part and yields no ID.
            if (parts.Length < 2)
            {
                Mod.Logger?.Error($"[SpawnRandomItem] Effect code has less than 2 parts after splitting: {parts.Length}");
                return null;
            }

            // The last part should be the item ID
            string itemIdString = parts[parts.Length - 1];
            Mod.Logger?.Msg($"[SpawnRandomItem] Attempting to parse last part as item ID: '{itemIdString}'");
            
            // The parse accepts a leading sign, so "spawnItem_-3" gives -3. It fails on an empty
            // segment ("spawnItem_") and on values outside the int range, and both return null.
            if (int.TryParse(itemIdString, out int itemId))
            {
                Mod.Logger?.Msg($"[SpawnRandomItem] Successfully parsed item ID: {itemId}");
                return itemId;
            }

            Mod.Logger?.Error($"[SpawnRandomItem] Failed to parse '{itemIdString}' as integer");
            return null;
        }
    }
}
