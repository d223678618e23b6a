using ConnectorLib.JSON;
using KMod;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace PriroTia.Delegates.Effects.Implementations
{
    /// <summary>
    /// Handles every code starting with "gas_"; the part after the first underscore picks the gas,
    /// or "sponge" to thin out whatever gas is near the cursor.
    /// </summary>
    [EffectAttribute("gas_.*")]
    public class Gasses : Effect
    {
        public Gasses(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }
        public static CellModifyMassEvent ModEvent = new CellModifyMassEvent("Modified", "Modified by PriroTia", true);
        public static CellElementEvent Event = new CellElementEvent("Spawned", "Created by PriroTia", true, true);

        public override EffectResponse Start(EffectRequest request)
        {
            try
            {
                var args = request.code.Split('_');
                // A code with no underscore has no target part, so it fails outright instead of
                // being retried.
                if (args.Length < 2) return EffectResponse.Failure(request.ID, StandardErrors.TargetInvalid);

                List<MinionIdentity> dupes = Components.LiveMinionIdentities.Items;
                // With no living colonists the colony is not in play, so the request is retried
                // later rather than refused.
                if (Enumerable.Count(dupes) == 0) return EffectResponse.Retry(request.ID);

                if (args[1] != "sponge")
                {
                    int cell = PriroTiaMod.getCursorCell();
                    // Moves from the cursor to a nearby cell that passes IsEmpty within a radius
                    // of 4, so a cursor over a wall can still work.
                    cell = PriroTiaMod.SearchCell(cell, 4, cell => PriroTiaMod.IsEmpty(cell));
                    // Spreads out through up to 2 steps of connected empty cells; an empty list
                    // means there was nowhere to put gas.
                    List<int> cells = PriroTiaMod.FloodCell(cell, 2, cell => PriroTiaMod.IsEmpty(cell));

                    if (cells.Count == 0) return EffectResponse.Retry(request.ID);

                    Element gas = null;
                    switch (args[1])
                    {
                        case "oxygen":
                            gas = ElementLoader.FindElementByName("OXYGEN");
                            break;
                        case "chlorine":
                            gas = ElementLoader.FindElementByName("CHLORINEGAS");
                            break;
                        case "helium":
                            gas = ElementLoader.FindElementByName("HELIUM");
                            break;
                        case "hydrogen":
                            gas = ElementLoader.FindElementByName("HYDROGEN");
                            break;
                        case "methane":
                            gas = ElementLoader.FindElementByName("METHANE");
                            break;
                        case "carbon":
                            gas = ElementLoader.FindElementByName("CARBONDIOXIDE");
                            break;
                    }

                    // An unknown gas name, or a name the element table does not hold, leaves gas
                    // null; this fails the request.
                    if (gas == null) return EffectResponse.Failure(request.ID, StandardErrors.INVALID_PARAMETERS);

                    foreach (int c in cells)
                    {
                        // Each cell gets twice the element's default mass at its default
                        // temperature, so a default mass of 1 puts 2 into every cell.
                        SimMessages.ReplaceAndDisplaceElement(c, gas.id, Event, gas.defaultValues.mass * 2, gas.defaultValues.temperature, 255, 0, -1);
                    }

                    PriroTiaMod.showMessage("Gas Spawn", request.viewer + " created " + args[1]);

                    return EffectResponse.Success(request.ID);
                }

                else if (args[1] == "sponge")
                {
                    int cell = PriroTiaMod.getCursorCell();
                    cell = PriroTiaMod.SearchCell(cell, 4, cell => PriroTiaMod.IsEmpty(cell));
                    // The vacuum reaches 4 steps, wider than the 2 steps used for spawning gas.
                    List<int> cells = PriroTiaMod.FloodCell(cell, 4, cell => PriroTiaMod.IsEmpty(cell));

                    if (cells.Count == 0) return EffectResponse.Retry(request.ID);

                    foreach (int c in cells)
                    {
                        float mass = Grid.Mass[c];
                        // Cells already at 0.05 or less are left alone, which keeps very thin gas
                        // from being changed again.
                        if (mass > 0.05f)
                        {
                            // Takes away 97.5% of the cell's mass and leaves the rest, so 2.0
                            // drops to 0.05 and the element, temperature and cell type stay as
                            // they were.
                            SimMessages.ModifyMass(c, -(mass * 0.975f), 255, 0, ModEvent, Grid.Temperature[c], Grid.Element[c].id);
                        }
                    }

                    PriroTiaMod.showMessage("Vacuum", request.viewer + " removed gas");
                    return EffectResponse.Success(request.ID);
                }
            }
            catch (Exception e)
            {
                PriroTiaMod.LogDebug($"Effect error: {e}");
                return EffectResponse.Retry(request.ID);
            }

            // Reached only if neither branch returns, which the two checks on args[1] should
            // prevent.
            return EffectResponse.Retry(request.ID);
        }
    }
}
