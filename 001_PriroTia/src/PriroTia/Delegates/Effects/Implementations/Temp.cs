using System;
using System.Linq;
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

[Effect("tempup_.*", "tempdown_.*")]
public class Temp : Effect
{
    /// <summary>
    /// Codes look like "tempup_&lt;target&gt;_&lt;amount&gt;"; "tempdown" negates the parsed
    /// amount.
    /// </summary>
    public Temp(PriroTiaMod mod, NetworkClient client) : base(mod, client)
    {
    }

    public override EffectResponse Start(EffectRequest request)
    {
        try
        {
            string[] codeParts = request.code.Split('_');
            if (codeParts.Length < 3)
            {
                return EffectResponse.Failure(request.ID, StandardErrors.INVALID_PARAMETERS);
            }

            string type = codeParts[1];
            float amount = float.Parse(codeParts[2]);
            string message = "increased";

            if (codeParts[0] == "tempdown")
            {
                amount = amount * -1;
                message = "decreased";
            }

            Amount temp = Db.Get().Amounts.Temperature;
            MinionIdentity m = null;
            // Raising applies only below 44 and lowering only above 32, so these bounds limit who
            // is eligible, not the final value. For example, 43 plus 5 gives 48.
            var tempAmounts = Components.LiveMinionIdentities.Items
                .Select(m => temp.Lookup(m.gameObject))
                .Where(s => s != null && ((amount > 0 && s.value < 44) || (amount < 0 && s.value > 32)));

            // If no colonist is inside the allowed band for this direction, the request is
            // retried.
            if (tempAmounts.Count() == 0)
            {
                return EffectResponse.Retry(request.ID);
            }

            if (type == "all")
            {
                foreach (var amountInstance in tempAmounts)
                {
                    Instance.Logger.LogInfo($"current temp {amountInstance.value}");
                    amountInstance.ApplyDelta(amount);
                }
                showMessage("Temp " + message, request.viewer + " " + message + " everyone's temp", amount);
            }
            else
            {
                // Like Stress, the random colonist is drawn from those inside the 32 to 44 bounds.
                m = Components.LiveMinionIdentities.Items.Where(x => tempAmounts.Contains(temp.Lookup(x.gameObject))).GetRandom();

                var tempAmount = temp.Lookup(m.gameObject);
                tempAmount.ApplyDelta(amount);

                showMessage("Temp " + message, request.viewer + " " + message + " " + m.GetProperName() + "'s temp", amount, m.gameObject.transform);
            }
            return EffectResponse.Success(request.ID);
        }
        catch (Exception e)
        {
            LogDebug($"Effect error: {e}");
            return EffectResponse.Retry(request.ID);
        }
    }
}
