using ConnectorLib.JSON;
using KMod;
using Newtonsoft.Json;
using System;
using UnityEngine;

namespace PriroTia.Delegates.Effects.Implementations
{
    /// <summary>
    /// Places the prefab named after "spawnitem_" in the nearest empty cell to the cursor.
    /// </summary>
    [EffectAttribute("spawnitem_.*")]
    public class SpawnItem : Effect
    {
        public SpawnItem(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }
        public override EffectResponse Start(EffectRequest request)
        {
            try
            {
                var args = request.code.Split(new[] { '_' }, 2);
                // Only args[1] is used; it holds everything after the first underscore, so the
                // tag may itself contain underscores.
                if (args.Length < 2) return EffectResponse.Failure(request.ID, StandardErrors.TargetInvalid);

                int cell = PriroTiaMod.getCursorCell();
                cell = PriroTiaMod.SearchCell(cell, 4, c => PriroTiaMod.IsEmpty(c));
                // -1 means no empty cell was found within 4 of the cursor.
                if (cell == -1) return EffectResponse.Retry(request.ID);
                Vector3 position = Grid.CellToPos(cell);
                GameObject gameObject = null;
                gameObject = Util.KInstantiate(Assets.GetPrefab(new Tag(args[1])));
                // Sets the name back to the prefab's name, in place of the one KInstantiate gives
                // the clone.
                gameObject.name = Assets.GetPrefab(new Tag(args[1])).name;
                gameObject.SetActive(true);
                gameObject.transform.SetLocalPosition(position);
                PriroTiaMod.showMessage("Item Spawned", request.viewer + " spawned an object", 1, gameObject.transform);

                return EffectResponse.Success(request.ID);
            }
            catch (Exception e)
            {
                PriroTiaMod.LogDebug($"Effect error: {e}");
                return EffectResponse.Retry(request.ID);
            }
        }
    }
}
