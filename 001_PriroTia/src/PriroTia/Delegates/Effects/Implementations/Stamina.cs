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

/// <summary>
/// Codes look like "staminaup_&lt;target&gt;_&lt;amount&gt;"; a target of "all" hits every colonist
/// and any other value hits one random one.
/// </summary>
[Effect("staminaup_.*", "staminadown_.*")]
public class Stamina : Effect
{
    public Stamina(PriroTiaMod mod, NetworkClient client) : base(mod, client)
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
            // float.Parse can throw on bad input; the catch turns that into a retry, not an
            // invalid-parameters failure.
            float amount = float.Parse(codeParts[2]);
            string message = "increased";

            if (codeParts[0] == "staminadown")
            {
                amount = amount * -1;
                message = "decreased";
            }

            Amount stamina = Db.Get().Amounts.Stamina;
            // Only colonists who can still move in the requested direction are kept: below 100
            // when raising, above 0 when lowering. The query is lazy and runs again on each
            // enumeration.
            var minions = Components.LiveMinionIdentities.Items
                .Select(m => (m, stamina.Lookup(m.gameObject)))
                .Where(s => s.Item2 != null && ((amount > 0 && s.Item2.value < 100) || (amount < 0 && s.Item2.value > 0)));

            // No eligible colonist means nothing would change, so the request is retried.
            if (minions.Count() == 0)
            {
                return EffectResponse.Retry(request.ID);
            }

            if (type == "all")
            {
                foreach (var (minion, amountInstance) in minions)
                {
                    amountInstance.ApplyDelta(amount);
                }
                showMessage("Stamina " + message, request.viewer + " " + message + " everyone's stamina", amount);
            }
            else
            {
                // The random pick comes from the filtered set, so the chosen colonist always has a
                // stamina amount that can still move.
                var (minion, amountInstance) = minions.GetRandom();

                var staminaAmount = stamina.Lookup(minion.gameObject);
                staminaAmount.ApplyDelta(amount);

                showMessage("Stamina " + message, request.viewer + " " + message + " " + minion.GetProperName() + "'s stamina", amount, minion.gameObject.transform);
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
