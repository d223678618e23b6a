using ConnectorLib.JSON;
using KMod;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace PriroTia.Delegates.Effects.Implementations
{
    [EffectAttribute("research_.*")]
    public class Tech : Effect
    {
        public Tech(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request)
        {
            try
            {
                // Every action works on the active research, so with nothing being researched the
                // request is retried.
                if (Research.Instance.GetActiveResearch() == null) return EffectResponse.Retry(request.ID);

                var args = request.code.Split('_');
                if (args.Length < 2) return EffectResponse.Failure(request.ID, StandardErrors.TargetInvalid);

                switch(args[1])
                {
                    case "complete":
                        Research.Instance.CompleteQueue();
                        PriroTiaMod.showMessage("Research Completed", request.viewer + " completed the current research", 1);
                        break;
                    case "reset":
                        TechInstance researchToReset = Research.Instance.GetActiveResearch();
                        // The keys are copied first because RemoveResearchPoints may change
                        // PointsByTypeID while the loop runs.
                        List<string> keys = new List<string>(researchToReset.progressInventory.PointsByTypeID.Keys.ToList());
                        foreach (string key in keys)
                        {
                            // Takes away every point stored for each type, bringing progress back
                            // to zero.
                            researchToReset.progressInventory.RemoveResearchPoints(key, researchToReset.progressInventory.PointsByTypeID[key]);
                        }
                        PriroTiaMod.showMessage("Research Reset", request.viewer + " reset the current research progress");
                        break;
                    case "plus":
                        TechInstance researchToAdvance = Research.Instance.GetActiveResearch();
                        foreach (KeyValuePair<string, float> kvp in researchToAdvance.tech.costsByResearchTypeID)
                        {
                            // Adds a quarter of each type's cost, so a cost of 50 gives 12.5
                            // points, and then caps the total at the cost.
                            researchToAdvance.progressInventory.AddResearchPoints(kvp.Key, kvp.Value * 0.25f);
                            if(researchToAdvance.progressInventory.PointsByTypeID[kvp.Key] > researchToAdvance.tech.costsByResearchTypeID[kvp.Key]) researchToAdvance.progressInventory.PointsByTypeID[kvp.Key] = researchToAdvance.tech.costsByResearchTypeID[kvp.Key];
                        }
                        PriroTiaMod.showMessage("Research Advanced", request.viewer + " advanced the current research", 1);
                        break;
                    case "minus":
                        TechInstance researchToRegress = Research.Instance.GetActiveResearch();
                        foreach (KeyValuePair<string, float> kvp in researchToRegress.tech.costsByResearchTypeID)
                        {
                            researchToRegress.progressInventory.RemoveResearchPoints(kvp.Key, kvp.Value * 0.25f);
                            // Takes away a quarter of each cost and then sets any negative total
                            // back to 0.
                            if (researchToRegress.progressInventory.PointsByTypeID[kvp.Key] < 0) researchToRegress.progressInventory.PointsByTypeID[kvp.Key] = 0;
                        }
                        PriroTiaMod.showMessage("Research Regressed", request.viewer + " regressed the current research");
                        break;
                }

                // Research centers are told points changed, by reflection, so their display
                // updates after the direct edits above.
                Research.Instance.CallMethod("NotifyResearchCenters", GameHashes.ResearchPointsChanged, null);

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
