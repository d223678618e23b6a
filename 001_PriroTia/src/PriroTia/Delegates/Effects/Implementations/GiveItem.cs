using System;
using System.Collections.Generic;
using System.Linq;
using ConnectorLib.JSON;
using System.Collections.Concurrent;
using UnityEngine;
using Last.Management;

using Last.Battle;
using Last.Defaine;
using Last.Entity.Field;
using Last.Map;

namespace PriroTia.Delegates.Effects.Implementations
{
    /// <summary>
    /// Codes take the form "giveitem_&lt;name&gt;_&lt;id&gt;". The name uses '+' for spaces and
    /// serves the stack check and the message; the id selects the item content.
    /// </summary>
    [Effect(new string[] { "giveitem_Potion_1", "giveitem_Hi-Potion_2", "giveitem_Phoenix+Down_3", "giveitem_Ether_4", "giveitem_Antidote_5", "giveitem_Eye+Drops_6", "giveitem_Gold+Needle_7", "giveitem_Maiden's+Kiss_8", "giveitem_Mallet_9", "giveitem_Holy+Water_10", "giveitem_Tent_11", "giveitem_Cottage_12", "giveitem_Elixir_13", "giveitem_Magic+Lamp_22", "giveitem_Flame+Scroll_23", "giveitem_Water+Scroll_24", "giveitem_Lightning+Scroll_25" })]
    public class GiveItem : Effect
    {

        public GiveItem(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request)
        {
            try
            {
                if (!PriroTiaMod.BattleSubstateCheck())
                {
                    return EffectResponse.Retry(request.ID);
                }

                string ItemName = request.code.Split('_')[1];
                int Itemid = Int32.Parse(request.code.Split('_')[2]);

                // "Phoenix+Down" becomes "Phoenix Down", so it matches NaturalName and reads
                // properly in the message.
                if(ItemName.Contains('+'))
                {
                    ItemName = ItemName.Replace('+', ' ');
                }

                // If an owned stack with the same display name already holds 99, the request is
                // retried instead of adding. Matching is by name, not by id.
                foreach (Il2CppSystem.Collections.Generic.KeyValuePair<int, Last.Data.User.OwnedItemData> kvp in UserDataManager.instance.normalOwnedItems)
                {
                    if (kvp.value.NaturalName == ItemName)
                    {
                        if(kvp.value.Count == 99)
                        {
                            return EffectResponse.Retry(request.ID);
                        }
                    }
                }

                var itemcontent = Last.Systems.ContentUtitlity.GetContentOfTypeValue(Last.Defaine.Content.ContentType.ITEM, Itemid);

                // An id with no item content is retried, not failed.
                if (itemcontent == null)
                {
                    return EffectResponse.Retry(request.ID);
                }

                var ownedItemClient = new Last.Management.OwnedItemClient();
                ownedItemClient.AddOwnedItem(itemcontent, 1);

                // The article is "an" before a vowel and "a" otherwise, as in "an Ether" and "a
                // Potion". Only the first letter is checked.
                char firstCharacter = char.ToLower(ItemName[0]);
                string article = "a";
                if ("aeiou".Contains(firstCharacter))
                {
                    article = "an";
                }

                // Ids 13 and 14 get no article in the message.
                if (Itemid == 13 || Itemid== 14)
                {
                    PriroTiaMod._msgs.Enqueue(request.viewer + " gave you " + ItemName);
                }
                else
                {
                    PriroTiaMod._msgs.Enqueue(request.viewer + " gave you " + article + " " + ItemName);
                }
                
                AudioManager.instance.PlaySe(910, 0f, 0f, 0f);
                return EffectResponse.Success(request.ID);
            }
            catch (Exception e)
            {
                PriroTiaMod.LogDebug($"effect error: {e}");
                return EffectResponse.Retry(request.ID);
            }
        }
    }
}
