using Last.Data.Master;
using Last.Defaine.Content;
using Last.Management;
using Last.Systems;

namespace PriroTia.Delegates.Effects.Implementations;

/// <summary>
/// Test effect: for every master content entry of item type, adds one of that item to the owned
/// items. It then logs the owned entries whose count changed since they were last logged.
/// </summary>
[EffectAttribute("testeffect")]
public class TestEffect : Effect
{
    public TestEffect(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

    public override EffectResponse Start(EffectRequest request)
    {
        try
        {
            PriroTiaMod.mls.LogInfo("printing item list");
            var contents = MasterManager.Instance.GetList<Content>();
            var dictionaryEnum = contents.GetEnumerator();

            while (dictionaryEnum.MoveNext())
            {
                var pair = dictionaryEnum.Current;
                var value = pair.Value;


                // The int TypeId is cast so it can be compared with ContentType.
                var contentType = (ContentType)value.TypeId;
                var TypeValue = value.TypeValue;
                var Id = value.Id;

                if (contentType == ContentType.Item)
                {
                    var content = ContentUtitlity.GetContentOfTypeValue(contentType, TypeValue);

                    // Entries that resolve to no content are skipped, so they get no item and no
                    // log block.
                    if (content == null)
                    {
                        continue;
                    }

                    new OwnedItemClient().AddOwnedItem(content, 1);
                    

                    PriroTiaMod.mls.LogInfo("-------------------");
                    // The whole owned list is rescanned after each added item. inventoryDict keeps
                    // the last logged count per name, so only new or changed entries print; a name
                    // stored at 2 and now held at 3 is stored as 3 and logged once.
                    var ownedEnum = UserDataManager.instance.normalOwnedItems.GetEnumerator();
                    while (ownedEnum.MoveNext())
                    {
                        var ownedEntry = ownedEnum.Current;
                        var ownedItem = ownedEntry.value;

                        // Entries named "None" or null are never tracked or logged.
                        if (ownedItem.NaturalName == "None" || ownedItem.NaturalName == null)
                        {
                            continue;
                        }

                        if (PriroTiaMod.Instance.inventoryDict.ContainsKey(ownedItem.NaturalName))
                        {
                            if (ownedItem.Count == PriroTiaMod.Instance.inventoryDict[ownedItem.NaturalName])
                            {
                                continue;
                            }
                            else
                            {
                                // Remove then Add replaces the stored count, since Add alone
                                // throws on a key already present.
                                PriroTiaMod.Instance.inventoryDict.Remove(ownedItem.NaturalName);
                                PriroTiaMod.Instance.inventoryDict.Add(ownedItem.NaturalName, ownedItem.Count);
                            }
                            
                        }
                        else
                        {
                            PriroTiaMod.Instance.inventoryDict.Add(ownedItem.NaturalName, ownedItem.Count);
                        }

                        PriroTiaMod.mls.LogInfo(ownedItem.NaturalName);
                        PriroTiaMod.mls.LogInfo(ownedItem.Count);


                    }
                    PriroTiaMod.mls.LogInfo(contentType);
                    PriroTiaMod.mls.LogInfo(TypeValue);
                    PriroTiaMod.mls.LogInfo("-------------------");
                }

            }

            return EffectResponse.Success(request.ID);
        }
        catch (Exception ex)
        {
            PriroTiaMod.LogDebug($"effect error: {ex}");
            // Any exception answers Retry, so the request can be sent again.
            return EffectResponse.Retry(request.ID);
        }
    }
}
