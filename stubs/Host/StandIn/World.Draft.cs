/*
 * Stand-in for the loaded world of the room-drafting game: a first-person controller that can
 * move, the HUD counters (gold, gems, keys, dice) with their FSMs and texts, the FSMs for steps,
 * the eat popup, the observatory's stars and the draft's picker, the draft helper with its deck,
 * room pools and database, the PlayMaker GUI and the stats logger. The terminal's `draft` (a typed
 * line) starts a draft, as the player opening a door does.
 */
using HutongGames.PlayMaker;
using TMPro;
using UnityEngine;
using UnityStandardAssets.Characters.FirstPerson;

namespace StandIn;

public static partial class World
{
    /// <summary>The rooms the deck and the database hold, by their prefab's name.</summary>
    public static readonly string[] DraftRooms =
    [
        "Parlor", "Billiard Room", "Storeroom", "Kitchen", "Darkroom", "Gymnasium", "Furnace", "Chapel", "Observatory",
        "Casino", "Lost & Found", "Gallery", "Chamber of Mirrors", "Cloister", "Courtyard", "Aquarium", "Greenhouse",
    ];

    /// <summary>Each pool's rooms are named after the pool: "GreenRooms 1", "GreenRooms 2".</summary>
    public static readonly string[] DraftPools =
        ["GreenRooms", "BlueRooms", "RedRooms", "BedroomRooms", "ShopRooms", "HallwayRooms", "GearRooms", "TimeRooms", "DeadEnds", "FourWays"];

    private static void LoadDraft()
    {
        var player = new GameObject("FPSController").AddComponent<FirstPersonController>();
        player.m_WalkSpeed = player._actualWalkSpeed = 4f;
        player.m_RunSpeed = player._actualRunSpeed = 8f;
        FirstPersonController.Active = player;

        var hud = new GameObject("HUD");
        hud.transform.parent = new GameObject("__SYSTEM").transform;
        foreach ((string counter, string variable, string icon, string text) in new[]
        {
            ("Gold", "GOLD", "Gold Icon", "Gold #"), ("Gems", "GEMS", "Gems Icon", "Gem #"),
            ("Keys", "KEYS", "Keys Icon", "Key #"), ("Bones", "BONES", "Bones Icon", "Bone #"),
        })
        {
            var fsm = Child(hud, counter).AddComponent<PlayMakerFSM>();
            fsm.FsmName = counter;
            fsm.FsmVariables.IntVariables = [new FsmInt { Name = variable, Value = 0 }];
            Child(Child(fsm.gameObject, icon), text).AddComponent<TextMeshPro>().text = "0";
        }

        Fsm("Steps", new FsmInt { Name = "STEPS", Value = 50 });
        Fsm("EatPopup", new FsmInt { Name = "AddSteps" }).FsmVariables.StringVariables = [new FsmString { Name = "+Steps", Value = "" }];
        Fsm("Observatory(Clone)001", new FsmInt { Name = "StarTotal" });
        PlayMakerFSM picker = Fsm("MASTER PICKER - OVERRIDE", new FsmInt { Name = "SLOT", Value = 1 });

        var draft = new GameObject("Draft").AddComponent<RoomDraftHelper>();
        draft.Picker = picker;
        draft.Deck = draft.gameObject.AddComponent<RoomDeck>();
        foreach (string room in DraftRooms) draft.Database.Rooms.Add(new RoomTemplate { Prefab = new GameObject(room) });
        foreach (string pool in DraftPools)
        {
            var proxy = (PlayMakerArrayListProxy)typeof(RoomDraftHelper).GetField(pool).GetValue(draft);
            for (int i = 1; i <= 2; i++)
            {
                var prefab = new GameObject($"{pool} {i}");
                proxy.arrayList.Add(prefab);
                draft.Database.Rooms.Add(new RoomTemplate { Prefab = prefab });
            }
        }
        FillDeck(draft);
        picker.Transitions["Pick a Plan"] = draft.Draw;
        new Terminal.ConsoleCommand("draft", "The player opens a door: a draft starts.", _ => draft.StartDraft());

        new GameObject("PlayMakerGUI").AddComponent<PlayMakerGUI>();
        new GameObject("StatsLogger").AddComponent<StatsLogger>();
    }

    /// <summary>Puts the named rooms on the deck, twice over, in their order.</summary>
    public static void FillDeck(RoomDraftHelper draft)
    {
        draft.Deck.Cards.Clear();
        for (int i = 0; i < 2; i++) draft.Deck.Cards.AddRange(draft.Database.Rooms.Where(r => DraftRooms.Contains(r.Prefab.name)));
    }

    private static GameObject Child(GameObject parent, string name)
    {
        var child = new GameObject(name);
        child.transform.parent = parent.transform;
        return child;
    }

    private static PlayMakerFSM Fsm(string name, FsmInt variable)
    {
        var fsm = new GameObject(name).AddComponent<PlayMakerFSM>();
        fsm.FsmName = name;
        fsm.FsmVariables.IntVariables = [variable];
        return fsm;
    }
}
