using ConnectorLib.JSON;
using Database;
using KMod;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace PriroTia.Delegates.Effects.Implementations
{
    /// <summary>
    /// "spawn_arrive" speeds up the next immigrant, "spawn_self" and "spawn_dupe" create a
    /// colonist, and any other name is taken as a prefab tag placed near the cursor.
    /// </summary>
    [EffectAttribute("spawn_.*")]
    public class Spawn : Effect
    {
        public Spawn(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }
        public override EffectResponse Start(EffectRequest request)
        {
            try
            {
                var args = request.code.Split(new[] { '_' }, 2);
                if (args.Length < 2) return EffectResponse.Failure(request.ID, StandardErrors.TargetInvalid);

                if (args[1] == "arrive")
                {
                    if (Components.Telepads.Items.Count == 0) return EffectResponse.Retry(request.ID);
                    // Retried when a countdown is already at zero or immigrants are already
                    // waiting, so the timer is never reset again.
                    if (Immigration.Instance.timeBeforeSpawn == 0.0f || Immigration.Instance.ImmigrantsAvailable) return EffectResponse.Retry(request.ID);
                    Immigration.Instance.timeBeforeSpawn = 0.0f;
                    PriroTiaMod.showMessage("Dupe Available", request.viewer + " sent new dupes", 1);
                    return EffectResponse.Success(request.ID);
                }

                else if (args[1] == "self" || args[1] == "dupe")
                {
                    if (args[1] == "self")
                    {
                        foreach (MinionIdentity m in Components.LiveMinionIdentities.Items)
                        {
                            // A viewer gets only one colonist named after them; a match on the
                            // object's name causes a retry.
                            if (m.name == request.viewer) return EffectResponse.Retry(request.ID);
                        }
                    }

                    if (Components.Telepads.Items.Count == 0 && Components.LiveMinionIdentities.Items.Count == 0) return EffectResponse.Retry(request.ID);
                    GameObject gameObject = Util.KInstantiate(Assets.GetPrefab(MinionConfig.ID));
                    // Sets the name back to the prefab's name, in place of the one KInstantiate
                    // gives the clone.
                    gameObject.name = Assets.GetPrefab(MinionConfig.ID).name;
                    Immigration.Instance.ApplyDefaultPersonalPriorities(gameObject);
                    gameObject.SetActive(true);
                    // A random standard personality sets the new colonist's starting stats.
                    Personality p = Db.Get().Personalities.GetRandom(GameTags.Minions.Models.Standard, true);
                    new MinionStartingStats(p).Apply(gameObject);

                    List<Telepad> telepads = Components.Telepads.Items;
                    // Appears at a random printing pod, or next to a random living colonist if
                    // there is no pod; with neither, the request is retried before a colonist is made.
                    Vector3 position = (telepads.Count <= 0 ? Util.GetRandom(Components.LiveMinionIdentities.Items).transform.position : telepads.GetRandom().transform.position);

                    gameObject.transform.SetLocalPosition(position);
                    MinionIdentity minionIdentity = gameObject.GetComponent<MinionIdentity>();
                    // Plays the upgrade effect slightly in front of the new colonist.
                    UpgradeFX.Instance upgradeFx = new UpgradeFX.Instance(minionIdentity, new Vector3(0f, 0f, -0.1f));
                    upgradeFx.StartSM();
                    if (args[1] == "self")
                    {
                        minionIdentity.SetName(request.viewer);
                        PriroTiaMod.showMessage("Viewer Joined", request.viewer + " joined the colony", 1, gameObject.transform);
                    }
                    else PriroTiaMod.showMessage("Dupe Spawned", request.viewer + " spawned " + gameObject.GetProperName(), 1, gameObject.transform);
                    return EffectResponse.Success(request.ID);
                }

                int cell = PriroTiaMod.getCursorCell();
                cell = PriroTiaMod.SearchCell(cell, 4, c => PriroTiaMod.IsEmpty(c));
                // -1 means no empty cell was found within 4 of the cursor.
                if (cell == -1) return EffectResponse.Retry(request.ID);
                Vector3 cellPosition = Grid.CellToPos(cell);
                // An unknown tag makes GetPrefab fail, and the catch then turns that into Retry.
                GameObject spawnedObject = Util.KInstantiate(Assets.GetPrefab(new Tag(args[1])));
                spawnedObject.name = Assets.GetPrefab(new Tag(args[1])).name;
                spawnedObject.SetActive(true);
                spawnedObject.transform.SetLocalPosition(cellPosition);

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
