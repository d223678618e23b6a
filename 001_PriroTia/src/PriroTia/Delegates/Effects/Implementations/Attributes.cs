using ConnectorLib.JSON;
using Klei.AI;
using System;
using System.Linq;
using UnityEngine;

namespace PriroTia.Delegates.Effects.Implementations
{
    [Effect(new string[]
    {
        "Construction_up",
        "Construction_down",
        "Digging_up",
        "Digging_down",
        "Machinery_up",
        "Machinery_down",
        "Athletics_up",
        "Athletics_down",
        "Learning_up",
        "Learning_down",
        "Cooking_up",
        "Cooking_down",
        "Art_up",
        "Art_down",
        "Caring_up",
        "Caring_down",
        "Strength_up",
        "Strength_down",
        "Botanist_up",
        "Botanist_down",
        "Ranching_up",
        "Ranching_down"
    })]
    public class Attributes : Effect
    {
        public Attributes(PriroTiaMod mod, NetworkClient client)
            : base(mod, client)
        {
        }

        // Codes look like "Skill_up" or "Skill_down"; anything other than "down" counts as an
        // increase of one point.
        public override EffectResponse Start(EffectRequest request)
        {
            try
            {
                string[] codeParts = request.code.Split('_');
                if (codeParts.Length < 2)
                    return EffectResponse.Failure(request.ID, StandardErrors.INVALID_PARAM);
                float amount = 1f;
                string msg = "increased";
                if (codeParts[1] == "down")
                {
                    amount *= -1f;
                    msg = "decreased";
                }
                // The displayed name can differ from the code's prefix, for example "Digging" is
                // shown as "Excavation"; an unknown prefix leaves it empty.
                string attributeDisplayName = "";
                switch (codeParts[0])
                {
                    case "Construction":
                        attributeDisplayName = "Construction";
                        break;
                    case "Digging":
                        attributeDisplayName = "Excavation";
                        break;
                    case "Machinery":
                        attributeDisplayName = "Machinery";
                        break;
                    case "Athletics":
                        attributeDisplayName = "Athletics";
                        break;
                    case "Learning":
                        attributeDisplayName = "Science";
                        break;
                    case "Cooking":
                        attributeDisplayName = "Cuisine";
                        break;
                    case "Art":
                        attributeDisplayName = "Creativity";
                        break;
                    case "Caring":
                        attributeDisplayName = "Medicine";
                        break;
                    case "Strength":
                        attributeDisplayName = "Strength";
                        break;
                    case "Botanist":
                        attributeDisplayName = "Agriculture";
                        break;
                    case "Ranching":
                        attributeDisplayName = "Husbandry";
                        break;
                }
                MinionIdentity minionIdentity = null;
                // Retry rather than fail when no live colonists exist, so the request can succeed
                // later.
                if (Components.LiveMinionIdentities.Count() == 0)
                    return EffectResponse.Retry(request.ID);
                
                minionIdentity = Util.GetRandom(Components.LiveMinionIdentities);
                
                var modifiers = minionIdentity.GetComponent<MinionModifiers>();
                // The lookup uses the raw code prefix, not the display name in attributeDisplayName.
                var attributeInstance = modifiers.attributes.Get(codeParts[0]);
                // Keeps the total value within 0 to 20; for example, 20 plus 1 is refused and the
                // request is retried.
                if (attributeInstance.GetTotalValue() + amount > 20f || attributeInstance.GetTotalValue() + amount < 0f)
                    return EffectResponse.Retry(request.ID);
                
                attributeInstance.Add(new AttributeModifier(attributeInstance.Attribute.Id, amount, attributeDisplayName));
                PriroTiaMod.showMessage(attributeDisplayName + " " + msg,
                    request.viewer + " " + msg + " " + minionIdentity.GetProperName() + "'s " + attributeDisplayName, amount,
                    minionIdentity.gameObject.transform);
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
