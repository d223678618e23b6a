using ConnectorLib.JSON;
using System;
using System.Linq;
using UnityEngine;

namespace PriroTia.Delegates.Effects.Implementations
{
    [Effect(new string[]
    {
        "caloriesup_.*",
        "caloriesdown_.*"
    })]
    public class Calories : Effect
    {
        public Calories(PriroTiaMod mod, NetworkClient client)
            : base(mod, client)
        {
        }

        public override EffectResponse Start(EffectRequest request)
        {
            try
            {
                string[] codeParts = request.code.Split('_');
                if (codeParts.Length < 3)
                    return EffectResponse.Failure(request.ID, StandardErrors.INVALID_PARAM);
                var target = codeParts[1];
                // Codes look like "caloriesup_all_N" or "caloriesdown_<x>_N", with N in
                // kilocalories.
                float amount = float.Parse(codeParts[2]);
                string msg = "increased";
                if (codeParts[0] == "caloriesdown")
                {
                    amount *= -1f;
                    msg = "decreased";
                }

                amount *= 1000f; // calories read out in scale of kilo, so multiply by 1000

                var calories = Db.Get().Amounts.Calories;

                // Eligible colonists have calories under 3950000 when increasing, or over 500000
                // when decreasing.
                var eligibleColonists = from m in Components.LiveMinionIdentities.Items
                    select new
                    {
                        MinionIdentity =m,
                        AmountInstance = calories.Lookup(m.gameObject)
                    }
                    into s
                    where s.AmountInstance != null && ((amount > 0
                                                        && s.AmountInstance.value < 3950000f) ||
                                                       (amount < 0 && s.AmountInstance.value > 500000f))
                    select s;

                if (eligibleColonists.Count() == 0)
                    return EffectResponse.Retry(request.ID);

                // The "all" branch shows no message, unlike the single-colonist branch.
                if (target == "all")
                {
                    foreach (var s in eligibleColonists)
                    {
                        s.AmountInstance.ApplyDelta(amount);
                        // Never lets calories drop below 500000. For example, 600000 minus 200000
                        // gives 400000, which is then raised back to 500000.
                        if (s.AmountInstance.value < 500000f)
                            s.AmountInstance.SetValue(500000f);

                    }
                }
                else
                {
                    var random = Util.GetRandom(eligibleColonists);
                    var current = calories.Lookup(random.MinionIdentity.gameObject);
                    current.ApplyDelta(amount);
                    if (current.value < 500000f)
                        current.SetValue(500000f);
                    PriroTiaMod.showMessage("Calories " + msg,
                        request.viewer + " " + msg + " " + random.MinionIdentity.GetProperName() + "'s calories",
                        amount,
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
