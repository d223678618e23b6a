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

[Effect("stressup_.*", "stressdown_.*")]
public class Stress : Effect
{
    /// <summary>
    /// Codes look like "stressup_&lt;target&gt;_&lt;amount&gt;"; "stressdown" negates the parsed
    /// amount.
    /// </summary>
    public Stress(PriroTiaMod mod, NetworkClient client) : base(mod, client)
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

            if (codeParts[0] == "stressdown")
            {
                amount = amount * -1;
                message = "decreased";
            }

            Amount stress = Db.Get().Amounts.Stress;
            MinionIdentity m = null;

            // Colonists already at 100 when raising, or at 0 when lowering, are skipped.
            var stressAmounts = Components.LiveMinionIdentities.Items
                .Select(m => stress.Lookup(m.gameObject))
                .Where(s =>
                    s != null && 
                    ((amount > 0 && s.value < 100) || (amount < 0 && s.value > 0))
                );

            if (stressAmounts.Count() == 0)
            {
                return EffectResponse.Retry(request.ID);
            }

            if (type == "all")
            {
                foreach (var amountInstance in stressAmounts)
                {
                    amountInstance.ApplyDelta(amount);
                }
                // The message gets the negated amount, so a stress increase is shown with the sign
                // of a loss.
                showMessage("Stress " + message, request.viewer + " " + message + " everyone's stress", -amount);
            }
            else
            {
                // The random colonist is drawn from those that can still move, as for "all".
                m = Components.LiveMinionIdentities.Items.Where(x => stressAmounts.Contains(stress.Lookup(x.gameObject))).GetRandom();

                var stressAmount = stress.Lookup(m.gameObject);
                stressAmount.ApplyDelta(amount);

                showMessage("Stress " + message, request.viewer + " " + message + " " + m.GetProperName() + "'s stress", -amount, m.gameObject.transform);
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
