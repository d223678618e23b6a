/*
 * Stand-in for the room-drafting game's own types (global namespace): the draft helper with its
 * ten room pools and the room database, the deck that cards are drawn from, a drawn card and its
 * room template, and the stats logger.
 */
using System.Runtime.CompilerServices;
using UnityEngine;

/// <summary>A room: the prefab it builds.</summary>
public partial class RoomTemplate
{
    public GameObject Prefab;
}

public partial class RoomCard
{
    public RoomTemplate Template;
}

/// <summary>Every room template; null where none matches.</summary>
public partial class RoomDatabase
{
    internal List<RoomTemplate> Rooms { get; } = new();

    public RoomTemplate GetRoom(GameObject prefab) => Rooms.FirstOrDefault(r => r.Prefab == prefab);

    public RoomTemplate GetRoomByName(string name) => Rooms.FirstOrDefault(r => r.Prefab.name == name);
}

/// <summary>A pool of room prefabs.</summary>
public partial class PlayMakerArrayListProxy
{
    public Il2CppSystem.Collections.ArrayList arrayList = new();
}

/// <summary>The cards still to be drawn, the top one first; PickTop takes it off the deck.</summary>
public partial class RoomDeck : MonoBehaviour
{
    internal List<RoomTemplate> Cards { get; } = new();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public RoomCard PickTop(bool draft)
    {
        if (Cards.Count == 0) return null;
        RoomTemplate top = Cards[0];
        Cards.RemoveAt(0);
        return new RoomCard { Template = top };
    }
}

/// <summary>
/// A draft: for each of the picker's three slots it sets SLOT and draws a card by PickTop; the
/// cards drawn are kept by slot.
/// </summary>
public partial class RoomDraftHelper : MonoBehaviour
{
    public RoomDatabase Database = new();
    public PlayMakerArrayListProxy GreenRooms = new(), BlueRooms = new(), RedRooms = new(), BedroomRooms = new(), ShopRooms = new(),
        HallwayRooms = new(), GearRooms = new(), TimeRooms = new(), DeadEnds = new(), FourWays = new();

    internal RoomDeck Deck;
    internal PlayMakerFSM Picker;

    /// <summary>The cards on offer, slot 1 first.</summary>
    public RoomCard[] Drawn { get; } = new RoomCard[3];

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void StartDraft() => Draw();

    internal void Draw()
    {
        for (int slot = 1; slot <= Drawn.Length; slot++)
        {
            Picker.FsmVariables.GetFsmInt("SLOT").Value = slot;
            Drawn[slot - 1] = Deck.PickTop(false);
        }
    }
}

public partial class StatsLogger : MonoBehaviour
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake() { }
}
