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
            var tempOwn = MasterManager.Instance.GetList<Content>();
            var dictionaryEnum = tempOwn.GetEnumerator();

            while (dictionaryEnum.MoveNext())
            {
                var pair = dictionaryEnum.Current;
                var value = pair.Value;


                // TypeId is cast through int so it can be compared with ContentType.
                var TypeID = (ContentType)(int)value.TypeId;
                var TypeValue = value.TypeValue;
                var Id = value.Id;

                if (TypeID == ContentType.Item)
                {
                    var tmpTypeMaster = ContentUtitlity.GetContentOfTypeValue(TypeID, TypeValue);

                    // Entries that resolve to no content are skipped, so they get no item and no
                    // log block.
                    if (tmpTypeMaster == null)
                    {
                        continue;
                    }

                    new OwnedItemClient().AddOwnedItem(tmpTypeMaster, 1);
                    

                    PriroTiaMod.mls.LogInfo("-------------------");
                    // The whole owned list is rescanned after each added item. inventoryDict keeps
                    // the last logged count per name, so only new or changed entries print; a name
                    // stored at 2 and now held at 3 is stored as 3 and logged once.
                    var ownedEnum = UserDataManager.instance.normalOwnedItems.GetEnumerator();
                    while (ownedEnum.MoveNext())
                    {
                        var pair2 = ownedEnum.Current;
                        var value2 = pair2.value;

                        // Entries named "None" or null are never tracked or logged.
                        if (value2.NaturalName == "None" || value2.NaturalName == null)
                        {
                            continue;
                        }

                        if (PriroTiaMod.Instance.inventoryDict.ContainsKey(value2.NaturalName))
                        {
                            if (value2.Count == PriroTiaMod.Instance.inventoryDict[value2.NaturalName])
                            {
                                continue;
                            }
                            else
                            {
                                // Remove then Add replaces the stored count, since Add alone
                                // throws on a key already present.
                                PriroTiaMod.Instance.inventoryDict.Remove(value2.NaturalName);
                                PriroTiaMod.Instance.inventoryDict.Add(value2.NaturalName, value2.Count);
                            }
                            
                        }
                        else
                        {
                            PriroTiaMod.Instance.inventoryDict.Add(value2.NaturalName, value2.Count);
                        }

                        PriroTiaMod.mls.LogInfo(value2.NaturalName);
                        PriroTiaMod.mls.LogInfo(value2.Count);


                    }
                    PriroTiaMod.mls.LogInfo(TypeID);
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
