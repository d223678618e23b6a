using System;
using System.Collections;
using System.Collections.Generic;
using BepInEx;
using ConnectorLib.JSON;
using HarmonyLib;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using Object = UnityEngine.Object;

namespace PriroTia.Delegates.Effects.Implementations;

// Each code ends in "_<key>"; Start takes the text after the last underscore as the ItemMap key,
// so every code here needs a matching key (lower-case) in ItemMap or the request fails with
// UnknownError.
[Effect(new[] {
 "spawn_item_airplanefood", "spawn_item_antirope", "spawn_item_antidote", "spawn_item_appleberrygreen", "spawn_item_appleberryred", "spawn_item_appleberryyellow",
 "spawn_item_backpack", "spawn_item_bandage", "spawn_item_beehive", "spawn_item_berrynanablue", "spawn_item_berrynanabrown", "spawn_item_berrynanapink",
 "spawn_item_berrynanayellow", "spawn_item_bingbong", "spawn_item_binoculars", "spawn_item_bugle", "spawn_item_book", "spawn_item_buglemagic", "spawn_item_buglescoutmaster",
 "spawn_item_climbingspike", "spawn_item_clusterberryblack", "spawn_item_clusterberryred", "spawn_item_clusterberryyellow", "spawn_item_clusterberryunused",
 "spawn_item_chaincannon", "spawn_item_compass", "spawn_item_cureall", "spawn_item_cursedskull", "spawn_item_egg", "spawn_item_energydrink", "spawn_item_firewood",
 "spawn_item_firstaidkit", "spawn_item_flagseagull", "spawn_item_flagturtle", "spawn_item_flare", "spawn_item_granolabar",
 "spawn_item_guidebook", "spawn_item_heatpack", "spawn_item_coconut", "spawn_item_coconuthalf", "spawn_item_honeycomb", "spawn_item_kingberrygreen", "spawn_item_kingberrypurple",
 "spawn_item_kingberryyellow", "spawn_item_lantern", "spawn_item_lanternfaerie", "spawn_item_lollipop", "spawn_item_magicbean", "spawn_item_marshmellow",
 "spawn_item_medicinalroot", "spawn_item_mushroomchubby", "spawn_item_mushroomcluster", "spawn_item_mushroomclusterpoison", "spawn_item_mushroomglow",
 "spawn_item_mushroomlace", "spawn_item_mushroomlacepoison", "spawn_item_mushroomnormie", "spawn_item_mushroomnormiepoison", "spawn_item_napberry",
 "spawn_item_nestegg", "spawn_item_pandorasbox", "spawn_item_passport", "spawn_item_pepperberry", "spawn_item_piratecompass", "spawn_item_stove", "spawn_item_ropecannon",
 "spawn_item_ropecannonanti", "spawn_item_rope", "spawn_item_scoutcookies", "spawn_item_scouteffigy", "spawn_item_shelfshroom", "spawn_item_shellbig", "spawn_item_stone",
 "spawn_item_toy", "spawn_item_toyscout", "spawn_item_trailmix","spawn_item_warpcompass", "spawn_item_winterberryorange", "spawn_item_winterberryyellow", "spawn_item_bounce",
 "spawn_item_healingdart", "spawn_item_guidepage", "spawn_item_guidepage0", "spawn_item_guidepage1", "spawn_item_guidepage2", "spawn_item_guidepage3",
 "spawn_item_guidepage4", "spawn_item_guidepage5", "spawn_item_guidepage6", "spawn_item_guidepage7", "spawn_item_guidepage8", "spawn_item_guidepagescroll",
 "spawn_item_healingpuff", "spawn_item_peelblue", "spawn_item_peelbrown", "spawn_item_peelpink", "spawn_item_peelyellow", "spawn_item_bugfix", "spawn_item_balloon",
 "spawn_item_balloonbunch", "spawn_item_scoutcannon", "spawn_item_parasol", "spawn_item_sunscreen", "spawn_item_aloeveral", "spawn_item_dynamite", "spawn_item_frisbee", "spawn_beeswarm",
 "spawn_item_checkpointflag", "spawn_item_rescuehook"
}, 0f, true)]
public class SpawnItemEffect : Effect
{
    // Maps the key from an effect code to the prefab name handed to Photon. Several keys can share
    // a name ("bingbong" and "toy", "book" and "guidebook"). A key must have no underscore,
    // because only the last underscore-separated part of the code is looked up.
    private static readonly Dictionary<string, string> ItemMap = new()
    {
        // Base items
        { "airplanefood",            "Airplane Food" },
        { "antirope",                "Anti-Rope Spool" },
        { "antidote",                "Antidote" },
        { "appleberrygreen",         "Apple Berry Green" },
        { "appleberryred",           "Apple Berry Red" },
        { "appleberryyellow",        "Apple Berry Yellow" },
        { "backpack",                "Backpack" },
        { "bandage",                 "Bandages" },
        { "beehive",                 "Beehive" },
        { "berrynanablue",           "Berrynana Blue" },
        { "berrynanabrown",          "Berrynana Brown" },
        { "berrynanapink",           "Berrynana Pink" },
        { "berrynanayellow",         "Berrynana Yellow" },
        { "bingbong",                "BingBong" },
        { "toy",                     "BingBong" },
        { "binoculars",              "Binoculars" },
        { "bugle",                   "Bugle" },
        { "buglemagic",              "Bugle_Magic" },
        { "buglescoutmaster",        "Bugle_Scoutmaster Variant" },
        { "climbingspike",           "ClimbingSpike" },
        { "clusterberryblack",       "Clusterberry Black" },
        { "clusterberryred",         "Clusterberry Red" },
        { "clusterberryyellow",      "Clusterberry Yellow" },
        { "clusterberryunused",      "Clusterberry_UNUSED" },
        { "chaincannon",             "ChainShooter" },
        { "compass",                 "Compass" },
        { "cureall",                 "Cure-All" },
        { "cursedskull",             "Cursed Skull" },
        { "egg",                     "Egg" },
        { "energydrink",             "Energy Drink" },
        { "firewood",                "FireWood" },
        { "firstaidkit",             "FirstAidKit" },
        { "flagseagull",             "Flag_Plantable_Seagull" },
        { "flagturtle",              "Flag_Plantable_Turtle" },
        { "flare",                   "Flare" },
        { "granolabar",              "Granola Bar" },
        { "book",                    "Guidebook" },
        { "guidebook",               "Guidebook" },
        { "heatpack",                "Heat Pack" },
        { "coconut",                 "Item_Coconut" },
        { "coconuthalf",             "Item_Coconut_half" },
        { "honeycomb",               "Item_Honeycomb" },
        { "kingberrygreen",          "Kingberry Green" },
        { "kingberrypurple",         "Kingberry Purple" },
        { "kingberryyellow",         "Kingberry Yellow" },
        { "lantern",                 "Lantern" },
        { "lanternfaerie",           "Lantern_Faerie" },
        { "lollipop",                "Lollipop" },
        { "magicbean",               "MagicBean" },
        { "marshmellow",             "Marshmallow" },
        { "medicinalroot",           "MedicinalRoot" },
        { "mushroomchubby",          "Mushroom Chubby" },
        { "mushroomcluster",         "Mushroom Cluster" },
        { "mushroomclusterpoison",   "Mushroom Cluster Poison" },
        { "mushroomglow",            "Mushroom Glow" },
        { "mushroomlace",            "Mushroom Lace" },
        { "mushroomlacepoison",      "Mushroom Lace Poison" },
        { "mushroomnormie",          "Mushroom Normie" },
        { "mushroomnormiepoison",    "Mushroom Normie Poison" },
        { "napberry",                "Napberry" },
        { "nestegg",                 "NestEgg" },
        { "pandorasbox",             "PandorasBox" },
        { "passport",                "Passport" },
        { "pepperberry",             "Pepper Berry" },
        { "piratecompass",           "Pirate Compass" },
        { "stove",                   "PortableStovetopItem" },
        { "ropecannon",              "RopeShooter" },
        { "ropecannonanti",          "RopeShooterAnti" },
        { "rope",                    "RopeSpool" },
        { "scoutcookies",            "ScoutCookies" },
        { "scouteffigy",             "ScoutEffigy" },
        { "shelfshroom",             "ShelfShroom" },
        { "shellbig",                "Shell Big" },
        { "stone",                   "Stone" },
        { "toyscout",                "Toy" },
        { "trailmix",                "TrailMix" },
        { "warpcompass",             "Warp Compass" },
        { "winterberryorange",       "Winterberry Orange" },
        { "winterberryyellow",       "Winterberry Yellow" },
        // New items
        { "bounce",                  "BounceShroom" },
        { "healingdart",             "HealingDart Variant" },
        { "guidepage",               "GuidebookPage" },
        { "guidepage0",              "GuidebookPage_0_Intro" },
        { "guidepage1",              "GuidebookPage_1_Mushrooms" },
        { "guidepage2",              "GuidebookPage_2_Campfire" },
        { "guidepage3",              "GuidebookPage_3_Revival" },
        { "guidepage4",              "GuidebookPage_4_BodyHeat Variant" },
        { "guidepage5",              "GuidebookPage_5_Sleepy Variant" },
        { "guidepage6",              "GuidebookPage_6_Awake Variant" },
        { "guidepage7",              "GuidebookPage_7_Crashout Variant" },
        { "guidepage8",              "GuidebookPage_8_FirstTeams" },
        { "guidepagescroll",         "GuidebookPageScroll Variant" },
        { "healingpuff",             "HealingPuffShroom" },
        { "peelblue",                "Berrynana Peel Blue Variant" },
        { "peelbrown",               "Berrynana Peel Brown Variant" },
        { "peelpink",                "Berrynana Peel Pink Variant" },
        { "peelyellow",              "Berrynana Peel Yellow" },
        { "bugfix",                  "Bugfix" },
        { "balloon",                 "Balloon" },
        { "balloonbunch",            "BalloonBunch" },
        { "scoutcannon",             "ScoutCannonItem" },
        { "beeswarm",                "BeeSwarm" },
        { "parasol",                 "Parasol" },
        { "sunscreen",               "Sunscreen" },
        { "aloeveral",               "AloeVera" },
        { "dynamite",                "Dynamite" },
        { "frisbee",                 "Frisbee" },
        { "checkpointflag",          "Flag_Plantable_Checkpoint" },
        { "rescuehook",              "RescueHook" }
    };

    public SpawnItemEffect(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

    public override EffectResponse Start(EffectRequest request)
    {
        var character = Character.localCharacter;
        // A missing, disabled, dead or fully passed-out character gets EffectRetryNow rather than
        // a hard failure, so the request is tried again once the player can receive an item.
        if (character == null || character != Character.localCharacter || !character.isActiveAndEnabled || character.data.dead || character.data.fullyPassedOut)
        {
            return EffectResponse.Failure(request.ID, StandardErrors.EffectRetryNow);
        }
        
        // For example "spawn_item_mushroomlace" splits into three parts and the last,
        // "mushroomlace", is the key. "spawn_beeswarm" gives "beeswarm". A code with no underscore
        // at all is refused.
        var parts = request.code.Split('_');
        if (parts.Length < 2)
            return EffectResponse.Failure(request.ID, StandardErrors.UnknownError);
        var extractedKey = parts[^1].ToLowerInvariant();

        if (!ItemMap.TryGetValue(extractedKey, out var prefabPath))
        {
            PriroTiaMod.Instance.Logger.LogWarning($"[SpawnItemEffect] No mapping for item '{extractedKey}'");
            return EffectResponse.Failure(request.ID, StandardErrors.UnknownError);
        }

        // Only the master client instantiates room objects. Any other client sends the request to
        // the host and does not spawn locally.
        if (PhotonNetwork.IsMasterClient)
        {
            return SpawnItemDirectly(prefabPath, character, request);
        }
        else
        {
            return SpawnItemViaHost(prefabPath, character, request);
        }
    }

    // Runs on the master client. The bee swarm is created as a plain room object and then made
    // angry; every other prefab goes through InstantiateItemRoom. Success means a non-null
    // instance came back, and any exception becomes UnknownError.
    private EffectResponse SpawnItemDirectly(string prefabPath, Character character, EffectRequest request)
    {
        var spawnPos = GetSpawnPosition(character);
        // The swarm is not an item, so it is matched by its name and takes the room-object path
        // instead of the item spawner.
        var isPrefab = prefabPath.Contains("BeeSwarm");
        GameObject instance = null;

        try
        {
            if (isPrefab)
            {
                if (prefabPath.Contains("BeeSwarm"))
                {
                    // The rotation is a fixed world-forward facing and does not depend on the
                    // character.
                    Quaternion facingPlayer = Quaternion.LookRotation(Vector3.forward);
                    instance = PhotonNetwork.InstantiateRoomObject(
                        "BeeSwarm",
                        spawnPos,
                        facingPlayer
                    );

                    var beeSwarm = instance.GetComponent<global::BeeSwarm>();

                    // GetAngry is a non-public BeeSwarm method reached through reflection, and 15f
                    // is passed as its only argument. If the method is not found, or the call
                    // throws, the swarm still counts as spawned, just not angered.
                    try
                    {
                        var method = typeof(global::BeeSwarm).GetMethod("GetAngry",
                            System.Reflection.BindingFlags.NonPublic |
                            System.Reflection.BindingFlags.Instance);

                        method?.Invoke(beeSwarm, new object[] { 15f });
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            else
            {
                instance = PhotonNetwork.InstantiateItemRoom(
                    prefabPath,
                    spawnPos,
                    Quaternion.identity
                );
            }
        }
        catch (Exception ex)
        {
            PriroTiaMod.Instance.Logger.LogError($"[SpawnItemEffect] Failed to instantiate '{prefabPath}': {ex.Message}");
            return EffectResponse.Failure(request.ID, StandardErrors.UnknownError);
        }

        // A null return from instantiation is treated as a failure, the same as a thrown
        // exception.
        if (instance == null)
        {
            PriroTiaMod.Instance.Logger.LogError($"[SpawnItemEffect] Instantiation returned null for '{prefabPath}'");
            return EffectResponse.Failure(request.ID, StandardErrors.UnknownError);
        }

        PriroTiaMod.Instance.Logger.LogInfo($"[SpawnItemEffect] Spawned '{prefabPath}' at {spawnPos}");
        return EffectResponse.Success(request.ID);
    }

    // Success here means only that the event was sent. The host's answer arrives later in the
    // callback and only gets logged, so a spawn the host refuses is still reported to Crowd
    // Control as a success.
    private EffectResponse SpawnItemViaHost(string prefabPath, Character character, EffectRequest request)
    {
        var spawnPos = GetSpawnPosition(character);
        
        // The position goes out as separate x/y/z floats in a nested dictionary, and the request
        // ID as a string. The host-side handler for "spawn_item" has to read these same key names.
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

        PriroTiaMod.Instance.Logger.LogInfo($"[SpawnItemEffect] Sending event data to host: {Newtonsoft.Json.JsonConvert.SerializeObject(eventData)}");

        if (CustomEventSystem.Instance.TriggerEvent("spawn_item", eventData, (response) =>
        {
            if (response.Success)
            {
                PriroTiaMod.Instance.Logger.LogInfo($"[SpawnItemEffect] Host spawned '{prefabPath}' successfully");
            }
            else
            {
                PriroTiaMod.Instance.Logger.LogError($"[SpawnItemEffect] Host failed to spawn '{prefabPath}': {response.Message}");
            }
        }))
        {
            PriroTiaMod.Instance.Logger.LogInfo($"[SpawnItemEffect] Requested host to spawn '{prefabPath}'");
            return EffectResponse.Success(request.ID);
        }
        else
        {
            PriroTiaMod.Instance.Logger.LogError($"[SpawnItemEffect] Failed to send spawn request to host");
            return EffectResponse.Failure(request.ID, StandardErrors.UnknownError);
        }
    }

    // Places the item 1.5 units in front of the body and 1 unit above it. For a character at
    // (0,0,0) facing +Z that is (0,1,1.5). A child named "Hip" overrides the root transform, and
    // the direct-child Find, when it succeeds, overrides the deep search.
    private Vector3 GetSpawnPosition(Character character)
    {
        var spawnPos = character.transform.position + (character.transform.forward * 1.5f) + Vector3.up;

        // In the deep search the last transform named "Hip" wins, because later matches overwrite
        // earlier ones.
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

    // Waits two frames before searching, so Scoutmasters created by the spawn already exist. Any
    // Scoutmaster not in the "existing" set is moved to a random spot within ±2 units on X and Z
    // of obj.
    private static IEnumerator HandleNewScoutmasters(HashSet<Scoutmaster> existing, GameObject obj)
    {
        yield return null;
        yield return null;

        var allMasters = Object.FindObjectsOfType<Scoutmaster>();
        var basePos = obj.transform.position;

        foreach (var master in allMasters)
        {
            if (!existing.Contains(master))
            {
                var randomOffset = new Vector3(UnityEngine.Random.Range(-2f, 2f), 0, UnityEngine.Random.Range(-2f, 2f));
                master.transform.position = basePos + randomOffset;
                PriroTiaMod.Instance.Logger.LogInfo($"[TOOT TOOT] Teleported NEW Scoutmaster to {master.transform.position}");
                // obj is destroyed inside the loop, so when there is more than one new Scoutmaster
                // this is called again for each of them.
                Object.Destroy(obj);
            }
        }
    }
}
