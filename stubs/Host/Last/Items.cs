/*
 * Stand-in for the item, equipment, gil and character-client types of the `Last.*` game that the
 * inventory and party effects read and change. Plain state: owned items and counts, gil, each
 * member's equipped items, and names, so that a change can be read back.
 */
using Last.Data.User;

namespace Last.Systems
{
    public enum EquipSlotType { None, Slot1, Slot2, Slot3, Slot4, Slot5, Slot6 }
}

namespace Last.Data.User
{
    public partial class OwnedItemData
    {
    }
}

namespace Last.Management
{
    /// <summary>Changes the party members' own data.</summary>
    public partial class OwnedCharacterClient
    {
        public void UpdateName(int id, string name) => UserDataManager.Instance().Members.First(m => m.Id == id).Name = name;
    }
}
