using ConnectorLib.JSON;
using System;
using System.Linq;
using UnityEngine;

namespace PriroTia.Delegates.Effects.Implementations
{
    [Effect(new string[]
    {
        "breathup_.*",
        "breathdown_.*"
    })]
    public class Breath : Effect
    {
        public Breath(PriroTiaMod mod, NetworkClient client)
            : base(mod, client)
        {
        }

        // Codes look like "breathup_all_N" or "breathdown_<x>_N"; N is parsed as a float and
        // negated for a decrease.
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
                if (codeParts[0] == "breathdown")
                {
                    amount *= -1f;
                    msg = "decreased";
                }

                var breath = Db.Get().Amounts.Breath;

                // Eligible colonists have a breath amount that is below 100 when increasing, or
                // above 0 when decreasing.
                var eligibleColonists = from m in Components.LiveMinionIdentities.Items
                    select new
                    {
                        MinionIdentity =m,
                        AmountInstance = breath.Lookup(m.gameObject)
                    }
                    into s
                    where s.AmountInstance != null && ((amount > 0
                                                        && s.AmountInstance.value < 100f) ||
                                                       (amount < 0 && s.AmountInstance.value > 0f))
                    select s;

                if (eligibleColonists.Count() == 0)
                    return EffectResponse.Retry(request.ID);

                // "all" changes every eligible colonist; otherwise one is picked at random.
                if (target == "all")
                {
                    foreach (var s in eligibleColonists)
                    {
                        s.AmountInstance.ApplyDelta(amount);
                    }

                    PriroTiaMod.showMessage("Breath " + msg, request.viewer + " " + msg + " everyone's breath",
                        amount, null);
                }
                else
                {
                    var random = Util.GetRandom(eligibleColonists);
                    var current = breath.Lookup(random.MinionIdentity.gameObject);
                    current.ApplyDelta(amount);
                    PriroTiaMod.showMessage("Breath " + msg,
                        request.viewer + " " + msg + " " + random.MinionIdentity.GetProperName() + "'s breath", amount,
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
