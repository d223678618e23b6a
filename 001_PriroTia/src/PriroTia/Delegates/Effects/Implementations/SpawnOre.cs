using System;
using ConnectorLib.JSON;
using HarmonyLib;
using Klei.AI;
using KSerialization;
using Newtonsoft.Json;
using UnityEngine;
using static PriroTia.PriroTiaMod;
using static Grid;
using static Sim;

namespace PriroTia.Delegates.Effects.Implementations;

/// <summary>
/// Codes look like "spawnore_&lt;element&gt;"; the part after the first underscore is passed to the
/// element lookup by name.
/// </summary>
[Effect("spawnore_.*")]
public class SpawnOre : Effect
{
    public SpawnOre(PriroTiaMod mod, NetworkClient client) : base(mod, client)
    {
    }

    public override EffectResponse Start(EffectRequest request)
    {
        try
        {
            string[] codeParts = request.code.Split('_');

            if (codeParts.Length < 2)
            {
                return EffectResponse.Failure(request.ID, StandardErrors.INVALID_PARAMETERS);
            }

            int cell = getCursorCell();
            // Searches up to 4 around the cursor for an empty cell; -1 means none was found, and
            // the request is retried rather than failed.
            cell = SearchCell(cell, 4, c => IsEmpty(c));

            if (cell == -1)
                return EffectResponse.Retry(request.ID);

            Vector3 nextPos = CellToPos(cell);

            // An element name that is not found fails the request; any other exception from here
            // on ends in the catch and is retried.
            Element element = ElementLoader.FindElementByName(codeParts[1]);

            if (element == null)
                return EffectResponse.Failure(request.ID, StandardErrors.INVALID_PARAMETERS);

            GameObject prefab = Assets.GetPrefab(element.tag);
            GameObject gameObject = GameUtil.KInstantiate(prefab, Grid.SceneLayer.Ore);
            SubstanceChunk chunk = gameObject.GetComponent<SubstanceChunk>();

            chunk.transform.SetPosition(nextPos);

            gameObject.SetActive(true);

            PrimaryElement pe = chunk.GetComponent<PrimaryElement>();
            // Mass and temperature come from the element's defaults, so every chunk of one ore
            // spawns the same.
            pe.Mass = element.defaultValues.mass;
            pe.Temperature = element.defaultValues.temperature;

            gameObject.SetActive(true);

            showMessage("Item Spawned", request.viewer + " spawned an object", 1f,
            gameObject.transform);
            
            return EffectResponse.Success(request.ID);
        }
        catch (Exception e)
        {
            LogDebug($"Effect error: {e}");
            return EffectResponse.Retry(request.ID);
        }
    }
}
