/*
 * Stand-in for a loaded session of the game under Il2CppScheduleOne: the local player alive as
 * host on a road, with a camera, cash and no wanted level; an NPC beside them; a police station
 * with two officers in its pool; the clock, the law, the navmesh, the teleport places; and a phone
 * whose apps canvas holds one ProductManagerApp.
 */

namespace StandIn;

using Il2CppFishNet;
using Il2CppScheduleOne;
using Il2CppScheduleOne.Audio;
using Il2CppScheduleOne.Console;
using Il2CppScheduleOne.Map;
using Il2CppScheduleOne.NPCs;
using Il2CppScheduleOne.Police;
using Il2CppScheduleOne.PlayerScripts;
using Il2CppScheduleOne.PlayerScripts.Health;
using Il2CppScheduleOne.UI;
using Il2CppScheduleOne.UI.Phone;
using Il2CppScheduleOne.UI.Phone.ProductManagerApp;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;
using Player = Il2CppScheduleOne.PlayerScripts.Player;
using PlayerMovement = Il2CppScheduleOne.PlayerScripts.PlayerMovement;

public static partial class World
{
    public static NPC AddScheduleNpc(string name, Vector3 position)
    {
        var npc = new GameObject(name).AddComponent<NPC>();
        npc.gameObject.AddComponent<NPCMovement>();
        npc.transform.position = position;
        NPCManager.NPCRegistry.Add(npc);
        return npc;
    }

    private static PoliceOfficer AddOfficer(string name, PoliceStation station)
    {
        var officer = new GameObject(name).AddComponent<PoliceOfficer>();
        officer.gameObject.AddComponent<NPCMovement>();
        officer.transform.position = station.transform.position;
        officer.gameObject.SetActive(false);
        station.OfficerPool.Add(officer);
        return officer;
    }

    private static void LoadIl2CppScheduleOne()
    {
        InstanceFinder.IsServer = true;
        PlayerMovement.SprintingRequiresStamina = true;
        PlayerMovement.JumpMultiplier = 1f;

        var player = new GameObject("Player").AddComponent<Player>();
        player.PlayerCode = "local";
        player.gameObject.AddComponent<PlayerHealth>();
        player.gameObject.AddComponent<PlayerMovement>();
        player.gameObject.AddComponent<PlayerInventory>().cashSlot.ItemInstance.Quantity = 500;
        var view = new GameObject("PlayerCamera");
        view.transform.SetParent(player.transform);
        PlayerCamera camera = view.AddComponent<PlayerCamera>();
        camera.Camera = view.AddComponent<Camera>();
        Player.Local = player;

        // Unity's Collider is abstract and has no size, so Unity would not add it. This stub's
        // Collider takes a size and stands for a box: here a 40 by 1 by 40 slab whose top lies at
        // height 0.
        var road = new GameObject("Road").AddComponent<Collider>();
        road.transform.position = new Vector3(0, -0.5f, 0);
        road.size = new Vector3(40, 1, 40);
        // NavMesh.Areas is this stub's own list of walkable boxes, which Unity's NavMesh lacks.
        // The one box spans -200 to 200 on x and z, covering the station and every teleport place.
        NavMesh.Areas.Clear();
        NavMesh.Areas.Add((new Vector3(-200, 0, -200), new Vector3(200, 0, 200)));

        new GameObject("NPCManager").AddComponent<NPCManager>();
        NPCManager.NPCRegistry.Clear();
        AddScheduleNpc("Neighbour", new Vector3(1, 0, 0));

        PoliceStation.PoliceStations.Clear();
        var station = new GameObject("PoliceStation").AddComponent<PoliceStation>();
        station.transform.position = new Vector3(60, 0, 0);
        PoliceStation.PoliceStations.Add(station);
        AddOfficer("Officer 1", station);
        AddOfficer("Officer 2", station);

        new GameObject("TimeManager").AddComponent<TimeManager>().CurrentTime = 900;
        new GameObject("LawManager").AddComponent<LawManager>().Intensity = 1f;
        new GameObject("AudioManager").AddComponent<AudioManager>();
        Teleport.Places.Clear();
        string[] places = ["rv", "townhall", "motel", "barn", "docks", "laundromat", "postoffice", "bungalow"];
        for (int i = 0; i < places.Length; i++) Teleport.Places[places[i]] = new Vector3(100 + 10 * i, 0, -50);

        var phone = new GameObject("Phone");
        var home = new GameObject("HomeScreen").AddComponent<HomeScreen>();
        home.transform.SetParent(phone.transform);
        home.timeText = new GameObject("Time").AddComponent<Text>();
        home.timeText.transform.SetParent(home.transform);
        home.timeText.font = new Font { name = "PhoneFont" };
        var canvas = new GameObject("AppsCanvas").AddComponent<AppsCanvas>();
        canvas.transform.SetParent(phone.transform);
        var app = new GameObject("ProductManagerApp").AddComponent<ProductManagerApp>();
        app.transform.SetParent(canvas.transform);
        var container = new GameObject("Container");
        container.transform.SetParent(app.transform);
        app.appContainer = container.AddComponent<RectTransform>();
        app.appContainer.pivot = new Vector2(0.5f, 0.5f);
        app.appContainer.sizeDelta = new Vector2(480, 270);
        new GameObject("Products").transform.SetParent(container.transform);
        var icon = new GameObject("Icon");
        icon.transform.SetParent(app.transform);
        icon.AddComponent<Image>();
        app.appIconButton = icon.AddComponent<Button>();
        var label = new GameObject("Label");
        label.transform.SetParent(icon.transform);
        label.AddComponent<Text>().text = "Products";
    }
}
