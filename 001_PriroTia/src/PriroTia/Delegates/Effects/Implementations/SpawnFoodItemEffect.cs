using System;
using System.Collections.Generic;
using ConnectorLib.JSON;
using Newtonsoft.Json;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using Object = UnityEngine.Object;
using Random = System.Random;

namespace PriroTia.Delegates.Effects.Implementations;

/// <summary>
/// A single code with no item suffix: the item is chosen at random from this class's own ItemMap
/// instead of being read from the code.
/// </summary>
[Effect(new[] {
 "spawn_food"
}, 0f, true)]
public class SpawnFoodItemEffect : Effect
{
    // Only the values matter, since a key is never looked up. Every entry, including the
    // mixed-case "EggTurkey", has the same chance of being picked. Two entries with the same value
    // would double that item's odds.
    private static readonly Dictionary<string, string> ItemMap = new()
    {
        { "airplanefood",            "Airplane Food" },
        { "appleberrygreen",         "Apple Berry Green" },
        { "appleberryred",           "Apple Berry Red" },
        { "appleberryyellow",        "Apple Berry Yellow" },
        { "berrynanablue",           "Berrynana Blue" },
        { "berrynanabrown",          "Berrynana Brown" },
        { "berrynanapink",           "Berrynana Pink" },
        { "berrynanayellow",         "Berrynana Yellow" },
        { "clusterberryblack",       "Clusterberry Black" },
        { "clusterberryred",         "Clusterberry Red" },
        { "clusterberryyellow",      "Clusterberry Yellow" },
        { "egg",                     "Egg" },
        { "energydrink",             "Energy Drink" },
        { "granolabar",              "Granola Bar" },
        { "coconut",                 "Item_Coconut" },
        { "coconuthalf",             "Item_Coconut_half" },
        { "honeycomb",               "Item_Honeycomb" },
        { "kingberrygreen",          "Kingberry Green" },
        { "kingberrypurple",         "Kingberry Purple" },
        { "kingberryyellow",         "Kingberry Yellow" },
        { "lollipop",                "Lollipop" },
        { "marshmellow",             "Marshmallow" },
        { "napberry",                "Napberry" },
        { "nestegg",                 "NestEgg" },
        { "pepperberry",             "Pepper Berry" },
        { "scoutcookies",            "ScoutCookies" },
        { "shellbig",                "Shell Big" },
        { "trailmix",                "TrailMix" },
        { "winterberryorange",       "Winterberry Orange" },
        { "winterberryyellow",       "Winterberry Yellow" },
        { "EggTurkey",               "EggTurkey" }
    };

    public SpawnFoodItemEffect(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

    public override EffectResponse Start(EffectRequest request)
    {
        var character = Character.localCharacter;
        // Unlike SpawnItemEffect, this check skips the isActiveAndEnabled test. A dead or fully
        // passed-out player gets a retry instead of a failure.
        if (character == null || character.data.dead || character.data.fullyPassedOut)
        {
            return EffectResponse.Failure(request.ID, StandardErrors.EffectRetryNow);
        }

        // Next(Count) returns 0..Count-1, which is always a valid index into the values list. A
        // new System.Random is made on every call.
        var rng = new Random();
        int index = rng.Next(ItemMap.Count);
        var prefabPath = new List<string>(ItemMap.Values)[index];

        if (PhotonNetwork.IsMasterClient)
        {
            return SpawnItemDirectly(prefabPath, character, request);
        }
        else
        {
            return SpawnItemViaHost(prefabPath, character, request);
        }
    }

    // Same spawn and failure rules as the item path in SpawnItemEffect, but without logging. Any
    // exception or a null instance becomes UnknownError.
    private EffectResponse SpawnItemDirectly(string prefabPath, Character character, EffectRequest request)
    {
        var spawnPos = GetSpawnPosition(character);
        GameObject instance;
        try
        {
            instance = PhotonNetwork.InstantiateItemRoom(
                prefabPath,
                spawnPos,
                Quaternion.identity
            );
        }
        catch (Exception)
        {
            return EffectResponse.Failure(request.ID, StandardErrors.UnknownError);
        }

        if (instance == null)
        {
            return EffectResponse.Failure(request.ID, StandardErrors.UnknownError);
        }

        return EffectResponse.Success(request.ID);
    }

    // Uses the same "spawn_item" event and payload keys as SpawnItemEffect, so the host handles
    // both effects the same way. Success means only that the event was sent, because the
    // callback's result is ignored.
    private EffectResponse SpawnItemViaHost(string prefabPath, Character character, EffectRequest request)
    {
        var spawnPos = GetSpawnPosition(character);
        
        var eventData = new Dictionary<string, object>
        {
            ["prefabPath"] = prefabPath,
            ["spawnPosition"] = new Dictionary<string, object>
            {
                ["x"] = spawnPos.x,
                ["y"] = spawnPos.y,
                ["z"] = spawnPos.z
            },
            ["requestId"] = request.ID.ToString()
        };

        
        if (CustomEventSystem.Instance.TriggerEvent("spawn_item", eventData, (response) =>
        {
            if (response.Success)
            {
            }
        }))
        {
            return EffectResponse.Success(request.ID);
        }
        else
        {
            return EffectResponse.Failure(request.ID, StandardErrors.UnknownError);
        }
    }

    // 1.5 units in front and 1 unit up, using the same "Hip" override order as SpawnItemEffect:
    // direct child first, otherwise the last deep match, otherwise the root.
    private Vector3 GetSpawnPosition(Character character)
    {
        var spawnPos = character.transform.position + (character.transform.forward * 1.5f) + Vector3.up;

        var transforms = Character.localCharacter.transform.GetComponentsInChildren<Transform>();
        foreach (var t in transforms)
        {
            if (t.name == "Hip")
            {
                spawnPos = t.transform.position + (t.transform.forward * 1.5f) + Vector3.up;
            }
        }

        var playerTransform = Character.localCharacter.transform;
        var hipTransform = playerTransform.Find("Hip");
        if (hipTransform != null)
        {
            spawnPos = hipTransform.position + (hipTransform.forward * 1.5f) + Vector3.up;
        }
        
        return spawnPos;
    }
}
