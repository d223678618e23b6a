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
                    Vector3 position = (telepads.Count <= 0 ? ((KMonoBehaviour)Util.GetRandom<MinionIdentity>(Components.LiveMinionIdentities.Items)).transform.position : ((KMonoBehaviour)telepads.GetRandom()).transform.position);

                    gameObject.transform.SetLocalPosition(position);
                    MinionIdentity target1 = gameObject.GetComponent<MinionIdentity>();
                    // Plays the upgrade effect slightly in front of the new colonist.
                    UpgradeFX.Instance target = new UpgradeFX.Instance(target1, new Vector3(0f, 0f, -0.1f));
                    ((StateMachine.Instance)target).StartSM();
                    if (args[1] == "self")
                    {
                        target1.SetName(request.viewer);
                        PriroTiaMod.showMessage("Viewer Joined", request.viewer + " joined the colony", 1, gameObject.transform);
                    }
                    else PriroTiaMod.showMessage("Dupe Spawned", request.viewer + " spawned " + gameObject.GetProperName(), 1, gameObject.transform);
                    return EffectResponse.Success(request.ID);
                }

                int cell2 = PriroTiaMod.getCursorCell();
                cell2 = PriroTiaMod.SearchCell(cell2, 4, c => PriroTiaMod.IsEmpty(c));
                // -1 means no empty cell was found within 4 of the cursor.
                if (cell2 == -1) return EffectResponse.Retry(request.ID);
                Vector3 position1 = Grid.CellToPos(cell2);
                GameObject gameObject1 = null;
                // An unknown tag makes GetPrefab fail, and the catch then turns that into Retry.
                gameObject1 = Util.KInstantiate(Assets.GetPrefab(new Tag(args[1])));
                gameObject1.name = Assets.GetPrefab(new Tag(args[1])).name;
                gameObject1.SetActive(true);
                gameObject1.transform.SetLocalPosition(position1);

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
