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
    /// Kills one randomly chosen living colonist.
    /// </summary>
    [EffectAttribute("kill")]
    public class Kill : Effect
    {
        public Kill(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }
        public override EffectResponse Start(EffectRequest request)
        {
            try
            {
                List<MinionIdentity> dupes = Components.LiveMinionIdentities.Items;
                // Needs at least two colonists so the effect can never kill the last one;
                // otherwise it is retried.
                if (Enumerable.Count(dupes) < 2) return EffectResponse.Retry(request.ID);

                MinionIdentity dupe = dupes.GetRandom();
                Health dh = dupe.GetComponent<Health>();
                // Kill is called by name through CallMethod, so renaming it in the game breaks
                // this only when the effect runs.
                dh.CallMethod("Kill");
                PriroTiaMod.showMessage("Death", request.viewer + " killed " + dupe.GetProperName());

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
