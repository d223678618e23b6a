using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using ConnectorLib.JSON;
using PriroTia.Common;
using HarmonyLib;
using Photon.Pun;
using UnityEngine;

namespace PriroTia.Delegates.Effects.Implementations;

// Each code is "remove_item_" followed by a slug, and the slug is looked up in ItemMap. The
// backpack code is handled separately in Start, and any other new code needs a matching ItemMap
// key.
[Effect(new string[]
{
    "remove_item_airplanefood",
    "remove_item_antirope",
    "remove_item_antidote",
    "remove_item_appleberrygreen",
    "remove_item_appleberryred",
    "remove_item_appleberryyellow",
    "remove_item_book",
    "remove_item_backpack",
    "remove_item_bandage",
    "remove_item_beehive",
    "remove_item_berrynanablue",
    "remove_item_berrynanabrown",
    "remove_item_berrynanapink",
    "remove_item_berrynanayellow",
    "remove_item_bingbong",
    "remove_item_binoculars",
    "remove_item_bugle",
    "remove_item_buglemagic",
    "remove_item_buglescoutmaster",
    "remove_item_climbingspike",
    "remove_item_clusterberryblack",
    "remove_item_clusterberryred",
    "remove_item_clusterberryyellow",     
    "remove_item_clusterberryunused",
    "remove_item_chaincannon",
    "remove_item_compass",
    "remove_item_cureall",
    "remove_item_cursedskull",
    "remove_item_egg",
    "remove_item_energydrink",
    "remove_item_firewood",
    "remove_item_firstaidkit",
    "remove_item_flagseagull",
    "remove_item_flagturtle",
    "remove_item_flare",
    "remove_item_granolabar",
    "remove_item_guidebook",
    "remove_item_heatpack",
    "remove_item_coconut",
    "remove_item_coconuthalf",
    "remove_item_honeycomb",
    "remove_item_kingberrygreen",
    "remove_item_kingberrypurple",
    "remove_item_kingberryyellow",
    "remove_item_lantern",
    "remove_item_lanternfaerie",
    "remove_item_lollipop",
    "remove_item_magicbean",
    "remove_item_marshmellow",
    "remove_item_medicinalroot",
    "remove_item_mushroomchubby",
    "remove_item_mushroomcluster",
    "remove_item_mushroomclusterpoison",
    "remove_item_mushroomglow",
    "remove_item_mushroomlace",
    "remove_item_mushroomlacepoison",
    "remove_item_mushroomnormie",
    "remove_item_mushroomnormiepoison",
    "remove_item_napberry",
    "remove_item_nestegg",
    "remove_item_pandorasbox",
    "remove_item_passport",
    "remove_item_pepperberry",
    "remove_item_piratecompass",
    "remove_item_stove",
    "remove_item_ropecannon",
    "remove_item_ropecannonanti",
    "remove_item_rope",
    "remove_item_scoutcookies",
    "remove_item_scouteffigy",
    "remove_item_shelfshroom",
    "remove_item_shellbig",
    "remove_item_stone",
    "remove_item_toy",
    "remove_item_toyscout",
    "remove_item_trailmix",
    "remove_item_warpcompass",
    "remove_item_winterberryorange",
    "remove_item_winterberryyellow",
    "remove_item_bounce",
    "remove_item_healingdart",
    "remove_item_guidepage",
    "remove_item_guidepage0",
    "remove_item_guidepage1",
    "remove_item_guidepage2",
    "remove_item_guidepage3",
    "remove_item_guidepage4",
    "remove_item_guidepage5",
    "remove_item_guidepage6",
    "remove_item_guidepage7",
    "remove_item_guidepage8",
    "remove_item_guidepagescroll",
    "remove_item_healingpuff",
    "remove_item_peelblue",
    "remove_item_peelbrown",
    "remove_item_peelpink",
    "remove_item_peelyellow",
    "remove_item_bugfix"
}, 0f, true)]
public class RemoveItemEffect(PriroTiaMod mod, NetworkClient client) : Effect(mod, client)
{
    // Maps each slug to the prefab name compared against inventory slots with ==, so each value
    // must match the prefab name exactly. Lookup ignores case. "bingbong" and "toy" both resolve
    // to "BingBong", "book" and "guidebook" to "Guidebook", while "toyscout" resolves to "Toy".
    private static readonly Dictionary<string, string> ItemMap = new(System.StringComparer.OrdinalIgnoreCase)
    {
        { "airplanefood", "Airplane Food" },
        { "antirope", "Anti-Rope Spool" },
        { "antidote", "Antidote" },
        { "appleberrygreen", "Apple Berry Green" },
        { "appleberryred", "Apple Berry Red" },
        { "appleberryyellow", "Apple Berry Yellow" },
        { "backpack", "Backpack" },
        { "bandage", "Bandages" },
        { "beehive", "Beehive" },
        { "berrynanablue", "Berrynana Blue" },
        { "berrynanabrown", "Berrynana Brown" },
        { "berrynanapink", "Berrynana Pink" },
        { "berrynanayellow", "Berrynana Yellow" },
        { "bingbong", "BingBong" },
        { "toy", "BingBong" },
        { "binoculars", "Binoculars" },
        { "bugle", "Bugle" },
        { "buglemagic", "Bugle_Magic" },
        { "buglescoutmaster", "Bugle_Scoutmaster Variant" },
        { "climbingspike", "ClimbingSpike" },
        { "clusterberryblack", "Clusterberry Black" },
        { "clusterberryred", "Clusterberry Red" },
        { "clusterberryyellow", "Clusterberry Yellow" },
        { "clusterberryunused", "Clusterberry_UNUSED" },
        { "chaincannon", "ChainShooter" },
        { "compass", "Compass" },
        { "cureall", "Cure-All" },
        { "cursedskull", "Cursed Skull" },
        { "egg", "Egg" },
        { "energydrink", "Energy Drink" },
        { "firewood", "FireWood" },
        { "firstaidkit", "FirstAidKit" },
        { "flagseagull", "Flag_Plantable_Seagull" },
        { "flagturtle", "Flag_Plantable_Turtle" },
        { "flare", "Flare" },
        { "granolabar", "Granola Bar" },
        { "book", "Guidebook" },
        { "guidebook", "Guidebook" },
        { "heatpack", "Heat Pack" },
        { "coconut", "Item_Coconut" },
        { "coconuthalf", "Item_Coconut_half" },
        { "honeycomb", "Item_Honeycomb" },
        { "kingberrygreen", "Kingberry Green" },
        { "kingberrypurple", "Kingberry Purple" },
        { "kingberryyellow", "Kingberry Yellow" },
        { "lantern", "Lantern" },
        { "lanternfaerie", "Lantern_Faerie" },
        { "lollipop", "Lollipop" },
        { "magicbean", "MagicBean" },
        { "marshmellow", "Marshmallow" },
        { "medicinalroot", "MedicinalRoot" },
        { "mushroomchubby", "Mushroom Chubby" },
        { "mushroomcluster", "Mushroom Cluster" },
        { "mushroomclusterpoison", "Mushroom Cluster Poison" },
        { "mushroomglow", "Mushroom Glow" },
        { "mushroomlace", "Mushroom Lace" },
        { "mushroomlacepoison", "Mushroom Lace Poison" },
        { "mushroomnormie", "Mushroom Normie" },
        { "mushroomnormiepoison", "Mushroom Normie Poison" },
        { "napberry", "Napberry" },
        { "nestegg", "NestEgg" },
        { "pandorasbox", "PandorasBox" },
        { "passport", "Passport" },
        { "pepperberry", "Pepper Berry" },
        { "piratecompass", "Pirate Compass" },
        { "stove", "PortableStovetopItem" },
        { "ropecannon", "RopeShooter" },
        { "ropecannonanti", "RopeShooterAnti" },
        { "rope", "RopeSpool" },
        { "scoutcookies", "ScoutCookies" },
        { "scouteffigy", "ScoutEffigy" },
        { "shelfshroom", "ShelfShroom" },
        { "shellbig", "Shell Big" },
        { "stone", "Stone" },
        { "toyscout", "Toy" },
        { "trailmix", "TrailMix" },
        { "warpcompass", "Warp Compass" },
        { "winterberryorange", "Winterberry Orange" },
        { "winterberryyellow", "Winterberry Yellow" },
        { "bounce", "BounceShroom" },
        { "healingdart", "HealingDart Variant" },
        { "guidepage", "GuidebookPage" },
        { "guidepage0", "GuidebookPage_0_Intro" },
        { "guidepage1", "GuidebookPage_1_Mushrooms" },
        { "guidepage2", "GuidebookPage_2_Campfire" },
        { "guidepage3", "GuidebookPage_3_Revival" },
        { "guidepage4", "GuidebookPage_4_BodyHeat Variant" },
        { "guidepage5", "GuidebookPage_5_Sleepy Variant" },
        { "guidepage6", "GuidebookPage_6_Awake Variant" },
        { "guidepage7", "GuidebookPage_7_Crashout Variant" },
        { "guidepage8", "GuidebookPage_8_FirstTeams" },
        { "guidepagescroll", "GuidebookPageScroll Variant" },
        { "healingpuff", "HealingPuffShroom" },
        { "peelblue", "Berrynana Peel Blue Variant" },
        { "peelbrown", "Berrynana Peel Brown Variant" },
        { "peelpink", "Berrynana Peel Pink Variant" },
        { "peelyellow", "Berrynana Peel Yellow" },
        { "bugfix", "Bugfix"}
    };

    public override EffectResponse Start(EffectRequest request)
    {
        Character localCharacter = Character.localCharacter;
        // Dead or fully passed-out characters are refused with a temporary error, so the request
        // can be retried later.
        if (localCharacter == null || localCharacter.data.dead || localCharacter.data.fullyPassedOut)
            return EffectResponse.Failure(request.ID, StandardErrors.TemporarilyUnavailable);


        Item currentItem = localCharacter.data.currentItem;
        // The Unity object's bool conversion treats a missing or destroyed item as no held item,
        // which gives a null name here.
        string currentlyHeldItemName = (currentItem ? currentItem.name : null);

        // The backpack does not go through the itemSlots search. It is dropped by sending slot
        // index 3 to the same drop RPC.
        if (request.code == "remove_item_backpack")
        {
            // An empty backpack slot is reported as temporarily unavailable, not as success.
            if (localCharacter.player.backpackSlot.IsEmpty())
            {
                return EffectResponse.Failure(request.ID, StandardErrors.TemporarilyUnavailable);
            }
            // The drop point is 1.5 units ahead of the character's origin and 1 unit up.
            Vector3 position = localCharacter.transform.position + localCharacter.transform.forward * 1.5f + Vector3.up;
            // RpcTarget.All makes every client, including this one, run the drop. The slot index
            // is boxed as an object for the RPC argument list.
            localCharacter.refs.items.photonView.RPC("DropItemFromSlotRPC", RpcTarget.All, (object)(byte)3, (object)position);
            return EffectResponse.Success(request.ID);
        }

        // For example, "remove_item_guidepage3" splits into ["remove", "item", "guidepage3"]. Only
        // parts[2] is read, so a slug must never contain an underscore.
        string[] parts = request.code.Split('_');
        if (parts.Length < 3)
            return EffectResponse.Failure(request.ID, StandardErrors.InvalidParameter);

        string slug = parts[2].ToLowerInvariant();
        if (!ItemMap.TryGetValue(slug, out var itemName))
        {
            PriroTiaMod.Instance.Logger.LogWarning("[RemoveItemEffect] No mapping found for slug '" + slug + "'");
            return EffectResponse.Failure(request.ID, StandardErrors.InvalidParameter);
        }

        ItemSlot[] itemSlots = localCharacter.player.itemSlots;
        // Only the first slot that holds the item is dropped, because the loop returns on that
        // match. Duplicates in later slots stay in place.
        for (int i = 0; i < itemSlots.Length; i++)
        {
            ItemSlot itemSlot = itemSlots[i];
            if (!itemSlot.IsEmpty() && itemSlot.GetPrefabName() == itemName)
            {
                // The held name is matched by substring, so an instance name carrying a suffix
                // still matches. The held copy is destroyed on all clients before the slot drop is
                // sent.
                if (!string.IsNullOrEmpty(currentlyHeldItemName) && currentlyHeldItemName.Contains(itemName))
                {
                    localCharacter.refs.items.photonView.RPC("DestroyHeldItemRpc", RpcTarget.All, Array.Empty<object>());
                }

                // This is the default drop point, the same one the backpack uses. A "Hip"
                // transform found below replaces it.
                Vector3 slotDropPosition = localCharacter.transform.position + localCharacter.transform.forward * 1.5f + Vector3.up;
                Transform[] componentsInChildren = Character.localCharacter.transform.GetComponentsInChildren<Transform>();
                // Every descendant is searched, and the last one named "Hip" sets a point 0.5
                // units ahead of it.
                foreach (Transform transform in componentsInChildren)
                {
                    if (transform.name == "Hip")
                    {
                        slotDropPosition = transform.transform.position + transform.transform.forward * 0.5f + Vector3.up;
                    }
                }
                // Find checks only direct children. When it succeeds, its point 1.5 units ahead
                // overrides the result of the loop above.
                Transform hipTransform = Character.localCharacter.transform.Find("Hip");
                if (hipTransform != null)
                {
                    slotDropPosition = hipTransform.position + hipTransform.forward * 1.5f + Vector3.up;
                }

                // The RPC takes the slot index as a byte, so i is converted here.
                localCharacter.refs.items.photonView.RPC("DropItemFromSlotRPC", RpcTarget.All, Convert.ToByte(i), slotDropPosition);
                return EffectResponse.Success(request.ID);
            }
        }

        // Reached when no slot holds the mapped item.
        return EffectResponse.Failure(request.ID, StandardErrors.EffectUnavailable);
    }
}
