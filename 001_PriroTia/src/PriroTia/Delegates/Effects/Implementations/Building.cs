using ConnectorLib.JSON;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace PriroTia.Delegates.Effects.Implementations
{
    [Effect(new string[]
    {
        "building_.*"
    })]
    public class Building : Effect
    {
        public Building(PriroTiaMod mod, NetworkClient client)
            : base(mod, client)
        {
        }

        // Codes have the form "building_<target>_<action>"; an unknown target or action still
        // returns Success without doing anything.
        public override EffectResponse Start(EffectRequest request)
        {
            try
            {
                string[] strArray = request.code.Split('_');
                if (strArray.Length < 3)
                    return EffectResponse.Failure(request.ID, StandardErrors.INVALID_PARAM);

                switch (strArray[1])
                {
                    case "battery":
                        // Retry when there are no batteries at all; each battery is then handled
                        // independently.
                        if (Components.Batteries.Count == 0)
                            return EffectResponse.Retry(request.ID);
                        foreach (var i in Components.Batteries.Items)
                        {
                            var battery = i as Battery;
                            switch (strArray[2])
                            {
                                case "charge":
                                {
                                    // A charge adds a quarter of capacity, capped at the room
                                    // left. For example, with capacity 1000 and 900 stored, it
                                    // adds 100 instead of 250.
                                    var amount = battery.capacity / 4f;
                                    if (amount + battery.JoulesAvailable > battery.capacity) amount = battery.capacity - battery.JoulesAvailable;
                                    if(amount >= 0) battery.AddEnergy(amount);
                                    break;
                                }
                                case "fullcharge":
                                {
                                    var amount = battery.capacity - battery.JoulesAvailable;
                                    if(amount >= 0) battery.AddEnergy(amount);
                                    break;
                                }
                                case "deplete":
                                {
                                    // A deplete removes a quarter of capacity, capped at what is
                                    // stored, so the stored energy never goes below zero.
                                    var amount = battery.capacity / 4f;
                                    if (battery.JoulesAvailable - amount < 0) amount = battery.JoulesAvailable;
                                    if(amount >= 0) battery.ConsumeEnergy(amount);
                                    break;
                                }
                                case "fulldeplete": 
                                {
                                    var amount = battery.capacity;
                                    if (battery.JoulesAvailable - amount < 0) amount = battery.JoulesAvailable;
                                    if(amount >= 0) battery.ConsumeEnergy(amount);
                                    break;
                                }
                            }
                        }

                        // Any action other than "charge" or "fullcharge" announces a drain, even
                        // an unrecognised one.
                        if(strArray[2] == "charge" || strArray[2] == "fullcharge")
                            PriroTiaMod.showMessage("Batteries Charged", request.viewer + " charged the batteries", 1f,
                            null);
                        else
                            PriroTiaMod.showMessage("Batteries Drained", request.viewer + " drained the batteries", -1f,
                                null);
                        break;

                    case "toilet":
                        if (Components.Toilets.Count == 0)
                            return EffectResponse.Retry(request.ID);

                        foreach (var i in Components.Toilets.Items)
                        {
                            var toilet = i as Toilet;
                            switch (strArray[2])
                            {
                                case "clean":
                                {
                                    // A clean chore is created first so that OnCleanComplete
                                    // receives a chore object when invoked by name through
                                    // reflection.
                                    toilet.smi.CreateCleanChore();
                                    toilet.smi.CallMethod("OnCleanComplete",toilet.smi.cleanChore);
                                    break;
                                }
                                case "dirty": 
                                {
                                    // Soiling needs a worker; a random live colonist is used, and
                                    // with no colonists this throws and ends in a retry.
                                    var random = Util.GetRandom(Components.LiveMinionIdentities.Items);
                                    var standard = random.GetComponent<StandardWorker>();
                                    toilet.FlushMultiple(standard, 100);
                                    break;
                                }
                            }
                        }
                        
                        if(strArray[2] == "clean")
                            PriroTiaMod.showMessage("Toilets Cleaned", request.viewer + " cleaned the toilets", 1f,
                            null);
                        else
                            PriroTiaMod.showMessage("Dirty Toilets", request.viewer + " made the toilets dirty", -1f,
                                null);
                        break;

                    case "bed":
                        // Beds are counted only on the active world, not across every world.
                        if (Components.NormalBeds.CountWorldItems(ClusterManager.Instance.activeWorldId) == 0)
                            return EffectResponse.Retry(request.ID);

                        var items = Components.NormalBeds.GetItems(ClusterManager.Instance.activeWorldId);
                        
                        if (strArray[2] == "break")
                        {
                            // Only beds that still have hit points can be broken; if none remain,
                            // the request is retried.
                            var hitpoints = items.Select(b => b.gameObject.GetComponent<BuildingHP>()).Where(hp => hp != null && hp.HitPoints > 0).ToList();

                            if (hitpoints.Count == 0)
                                return EffectResponse.Retry(request.ID);

                            var random = Util.GetRandom(hitpoints);
                                
                            // Sends a building-damage event with comet-style damage of 10000 so
                            // the bed breaks in one hit.
                            random.gameObject.BoxingTrigger(
                                -794517298,
                                new BuildingHP.DamageSourceInfo()
                                {
                                    damage = Mathf.RoundToInt(10000),
                                    source = STRINGS.BUILDINGS.DAMAGESOURCES.COMET,
                                    popString = STRINGS.UI.GAMEOBJECTEFFECTS.DAMAGE_POPS.COMET
                                });
                            
                            PriroTiaMod.showMessage("Bed Broken", request.viewer + " broke a bed", -1f,
                                random.gameObject.transform);
                        }
                        // Each bed action is a separate check, so an unknown action breaks out of
                        // the case with Success and no message.
                        if (strArray[2] == "breakall")
                        {
                            var hitpoints = items.Select(b => b.gameObject.GetComponent<BuildingHP>()).Where(hp => hp != null && hp.HitPoints > 0).ToList();

                            if (hitpoints.Count == 0)
                                return EffectResponse.Retry(request.ID);

                            foreach (var hp in hitpoints)
                            {
                                hp.gameObject.BoxingTrigger(
                                    -794517298,
                                    new BuildingHP.DamageSourceInfo()
                                    {
                                        damage = Mathf.RoundToInt(10000),
                                        source = STRINGS.BUILDINGS.DAMAGESOURCES.COMET,
                                        popString = STRINGS.UI.GAMEOBJECTEFFECTS.DAMAGE_POPS.COMET
                                    });
                            }
                            
                            PriroTiaMod.showMessage("Bed Broken", request.viewer + " broke all beds", -1f,
                                null);
                        }
                        
                        if (strArray[2] == "repair")
                        {
                            // Only damaged beds are candidates; Repair(10000) restores them up to
                            // full.
                            var hitpoints = items.Select(b => b.gameObject.GetComponent<BuildingHP>()).Where(hp => hp != null && hp.HitPoints < hp.MaxHitPoints).ToList();

                            if (hitpoints.Count == 0)
                                return EffectResponse.Retry(request.ID);

                            var random = Util.GetRandom(hitpoints);
                                
                            random.Repair(10000);
                            
                            PriroTiaMod.showMessage("Bed Fixed", request.viewer + " repaired a bed", 1f,
                                random.gameObject.transform);
                        }
                        
                        if (strArray[2] == "repairall")
                        {
                            var hitpoints = items.Select(b => b.gameObject.GetComponent<BuildingHP>()).Where(hp => hp != null && hp.HitPoints < hp.MaxHitPoints).ToList();

                            if (hitpoints.Count == 0)
                                return EffectResponse.Retry(request.ID);

                            foreach (var hp in hitpoints)
                            {
                                hp.Repair(10000);
                            }

                            PriroTiaMod.showMessage("Bed Fixed", request.viewer + " repaired all beds", 1f,
                                null);
                        }
                        break;
                    
                    case "any":
                        var alloithingies = new List<BuildingHP>();

                        // Scans object layer 1 of every grid cell across the whole grid,
                        // collecting any building that has a BuildingHP component.
                        for (var i = 0; i < Grid.CellCount; i++)
                        {
                            var fo = Grid.Objects[i, 1];
                            if (fo != null)
                            {
                                var bhp = fo.GetComponent<BuildingHP>();

                                if (bhp != null)
                                {
                                    alloithingies.Add(bhp);
                                }
                            }
                        }

                        // Only "break" and "repair" are handled for "any"; there is no all-objects
                        // variant.
                        if (strArray[2] == "break")
                        {
                            var hitpoints = alloithingies.Where(b => b.HitPoints > 0).ToList();

                            if (hitpoints.Count == 0)
                                return EffectResponse.Retry(request.ID);

                            var random = Util.GetRandom(hitpoints);
                                
                            random.gameObject.BoxingTrigger(
                                -794517298,
                                new BuildingHP.DamageSourceInfo()
                                {
                                    damage = Mathf.RoundToInt(10000),
                                    source = STRINGS.BUILDINGS.DAMAGESOURCES.COMET,
                                    popString = STRINGS.UI.GAMEOBJECTEFFECTS.DAMAGE_POPS.COMET
                                });
                            
                            PriroTiaMod.showMessage("Object Broken", request.viewer + " broke an object", -1f,
                                random.gameObject.transform);
                        }
                        
                        if (strArray[2] == "repair")
                        {
                            // Repair candidates are buildings whose hit points are below their
                            // maximum.
                            var hitpoints = alloithingies.Where(b => b.HitPoints < b.MaxHitPoints).ToList();

                            if (hitpoints.Count == 0)
                                return EffectResponse.Retry(request.ID);

                            var random = Util.GetRandom(hitpoints);
                                
                            random.Repair(10000);
                            
                            PriroTiaMod.showMessage("Object Fixed", request.viewer + " repaired an object", 1f,
                                random.gameObject.transform);
                        }
                        break;
                }

                return EffectResponse.Success(request.ID);
            }
            catch (Exception ex)
            {
                PriroTiaMod.LogDebug(string.Format("Effect error: {0}", ex));
                return EffectResponse.Retry(request.ID);
            }
        }
    }
}
