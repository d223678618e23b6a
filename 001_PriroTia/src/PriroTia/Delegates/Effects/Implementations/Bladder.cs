using ConnectorLib.JSON;
using System;
using System.Linq;
using UnityEngine;

namespace PriroTia.Delegates.Effects.Implementations
{
    [Effect(new string[]
    {
        "bladderup_.*",
        "bladderdown_.*"
    })]
    public class Bladder : Effect
    {
        public Bladder(PriroTiaMod mod, NetworkClient client)
            : base(mod, client)
        {
        }

        // Codes look like "bladderup_all_N" or "bladderdown_<x>_N"; N is parsed as a float, and a
        // parse error ends in the retry below.
        public override EffectResponse Start(EffectRequest request)
        {
            try
            {
                string[] codeParts = request.code.Split('_');
                if (codeParts.Length < 3)
                    return EffectResponse.Failure(request.ID, StandardErrors.INVALID_PARAM);
                var target = codeParts[1];
                float amount = float.Parse(codeParts[2]);
                string msg = "increased";
                if (codeParts[0] == "bladderdown")
                {
                    amount *= -1f;
                    msg = "decreased";
                }

                var bladder = Db.Get().Amounts.Bladder;

                // Only colonists that can still move in the requested direction are eligible:
                // below 100 to increase, above 0 to decrease.
                var eligibleColonists = from m in Components.LiveMinionIdentities.Items
                    select new
                    {
                        MinionIdentity = m,
                        AmountInstance = bladder.Lookup(m.gameObject)
                    }
                    into s
                    where s.AmountInstance != null && ((amount > 0
                                                        && s.AmountInstance.value < 100f) ||
                                                       (amount < 0 && s.AmountInstance.value > 0f))
                    select s;

                if (eligibleColonists.Count() == 0)
                    return EffectResponse.Retry(request.ID);

                // "all" applies the change to every eligible colonist; any other second part picks
                // one at random.
                if (target == "all")
                {
                    foreach (var s in eligibleColonists)
                    {
                        s.AmountInstance.ApplyDelta(amount);
                    }

                    // The displayed amount is negated, unlike the other effects, so a higher
                    // bladder reads as a negative change.
                    PriroTiaMod.showMessage("Bladder " + msg, request.viewer + " " + msg + " everyone's bladder",
                        -amount, null);
                }
                else
                {
                    var random = Util.GetRandom(eligibleColonists);
                    var current = bladder.Lookup(random.MinionIdentity.gameObject);
                    current.ApplyDelta(amount);
                    PriroTiaMod.showMessage("Bladder " + msg,
                        request.viewer + " " + msg + " " + random.MinionIdentity.GetProperName() + "'s bladder",
                        -amount,
                        random.MinionIdentity.gameObject.transform);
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
