/*
 * Stand-in for the item, equipment, content, master-data, gil and character-client types of the
 * `Last.*` game that the inventory and party effects read and change. Plain state: the master rows
 * by id, owned items and counts, gil, each member's equipped items, and names, so that a change
 * can be read back. Stats that follow from equipment are not modelled.
 */
using Last.Data.Master;
using Last.Data.User;
using Last.Defaine.Content;
using Last.Management;
using Last.Systems;

namespace Last.Systems
{
    public enum EquipSlotType { None, Slot1, Slot2, Slot3, Slot4, Slot5, Slot6 }

    /// <summary>Finds master content rows by their kind and the id of the row they stand for.</summary>
    public static partial class ContentUtitlity
    {
        public static Content GetContentOfTypeValue(ContentType type, int typeValue) =>
            MasterManager.Instance.GetList<Content>().Values.FirstOrDefault(c => c.TypeId == (int)type && c.TypeValue == typeValue);
    }

    /// <summary>Reads the equip flags of parts groups and the job lists of job groups.</summary>
    public static partial class EquipUtility
    {
        public static Il2CppSystem.Collections.Generic.List<EquipSlotType> GetCanEquipSlots(PartsGroup group, EquipSlotType dominantArm, bool isTwoHand)
        {
            int[] flags = [group.Equip1Possible, group.Equip2Possible, group.Equip3Possible, group.Equip4Possible, group.Equip5Possible, group.Equip6Possible];
            var slots = new Il2CppSystem.Collections.Generic.List<EquipSlotType>();
            for (int i = 0; i < flags.Length; i++) if (flags[i] == 1) slots.Add(EquipSlotType.Slot1 + i);
            return slots;
        }

        public static bool CanEquipped(JobGroup group, int jobId) => group.JobIds.Contains(jobId);

        public static bool CanEquipped(OwnedItemData item, int jobId)
        {
            int groupId = item.Weapon?.EquipJobGroupId ?? item.Armor?.EquipJobGroupId ?? 0;
            return MasterManager.Instance.GetList<JobGroup>().TryGetValue(groupId, out JobGroup group) && CanEquipped(group, jobId);
        }
    }
}

namespace Last.Defaine.Content
{
    /// <summary>The kind of row a content entry stands for; the code spells the item kind both ways.</summary>
    public enum ContentType { None, ITEM, Weapon, Armor, Item = ITEM }
}

namespace Last.Data.Master
{
    /// <summary>An entry of the content list: its kind (a ContentType), the id of its row, and its name.</summary>
    public partial class Content
    {
        public int Id;
        public int TypeId;
        public int TypeValue;
        public string Name;
    }

    /// <summary>Which slots a piece may go in: 1 where it may.</summary>
    public partial class PartsGroup
    {
        public int Equip1Possible, Equip2Possible, Equip3Possible, Equip4Possible, Equip5Possible, Equip6Possible;
    }

    /// <summary>The jobs that may equip a piece of the group.</summary>
    public partial class JobGroup
    {
        public readonly List<int> JobIds = new();
    }

    public partial class Weapon
    {
        public int Id, EquipJobGroupId, SortId, Attack;
        public PartsGroup PartsGroup;
    }

    public partial class Armor
    {
        public int Id, EquipJobGroupId, SortId, Defense, EvasionRate;
        public PartsGroup PartsGroup;
    }
}

namespace Last.Data.User
{
    /// <summary>A stack of one content entry, with the weapon or armour row it stands for.</summary>
    public partial class OwnedItemData
    {
        public OwnedItemData(Content content, Armor armor, int count, Weapon weapon)
        {
            ContentId = content.Id;
            NaturalName = content.Name;
            Armor = armor;
            Weapon = weapon;
            Count = count;
        }

        public int ContentId;
        public string NaturalName;
        public int Count;
        public Weapon Weapon;
        public Armor Armor;
        public PartsGroup PartsGroup => Weapon?.PartsGroup ?? Armor?.PartsGroup;
    }

    public partial class OwnedCharacterData
    {
        public int JobId;
        public EquipSlotType DominantArm;
        public Il2CppSystem.Collections.Generic.Dictionary<EquipSlotType, OwnedItemData> EquipmentData = new();

        public EquipSlotType GetDominantArm() => DominantArm;
        public void UpdateEquipParameter() { }
        public void UpdateParameter() { }
    }
}

namespace Last.Management
{
    public partial class MasterManager
    {
        private readonly Dictionary<Type, object> m_lists = new();

        /// <summary>The master rows of one kind, by id.</summary>
        public Il2CppSystem.Collections.Generic.Dictionary<int, T> GetList<T>()
        {
            if (!m_lists.TryGetValue(typeof(T), out object list)) m_lists[typeof(T)] = list = new Il2CppSystem.Collections.Generic.Dictionary<int, T>();
            return (Il2CppSystem.Collections.Generic.Dictionary<int, T>)list;
        }
    }

    public partial class UserDataManager
    {
        /// <summary>The owned stacks by content id.</summary>
        public Il2CppSystem.Collections.Generic.Dictionary<int, OwnedItemData> normalOwnedItems = new();

        public Il2CppSystem.Collections.Generic.Dictionary<int, OwnedItemData> Last_Management_OwnedItemClient_IOwnedItemClient_GetNormalOwnedItemList() => normalOwnedItems;
    }

    /// <summary>Adds and removes owned items by content.</summary>
    public partial class OwnedItemClient
    {
        public void AddOwnedItem(int contentId, int count) => AddOwnedItem(MasterManager.Instance.GetList<Content>()[contentId], count);

        public void AddOwnedItem(Content content, int count)
        {
            var items = UserDataManager.Instance().normalOwnedItems;
            if (items.TryGetValue(content.Id, out OwnedItemData item)) { item.Count += count; return; }
            var master = MasterManager.Instance;
            master.GetList<Armor>().TryGetValue(content.TypeValue, out Armor armor);
            master.GetList<Weapon>().TryGetValue(content.TypeValue, out Weapon weapon);
            items[content.Id] = new OwnedItemData(content, content.TypeId == (int)ContentType.Armor ? armor : null, count, content.TypeId == (int)ContentType.Weapon ? weapon : null);
        }

        public void RemoveOwnedItem(int contentId, int count)
        {
            var items = UserDataManager.Instance().normalOwnedItems;
            if (!items.TryGetValue(contentId, out OwnedItemData item)) return;
            item.Count -= count;
            if (item.Count <= 0) items.Remove(contentId);
        }
    }

    /// <summary>Changes the party members' own data.</summary>
    public partial class OwnedCharacterClient
    {
        private static OwnedCharacterData Member(int id) => UserDataManager.Instance().Members.First(m => m.Id == id);

        public void UpdateName(int id, string name) => Member(id).Name = name;
        public void RemoveEquipOfTargetSlot(int id, EquipSlotType slot) => Member(id).EquipmentData.Remove(slot);
        public void SetEquip(int id, EquipSlotType slot, OwnedItemData item) => Member(id).EquipmentData[slot] = item;
    }
}

namespace StandIn
{
    public static partial class World
    {
        /// <summary>Every item the giveitem codes name, weapons and armour in the content list; the Hero (job 1) holds and wields a Sword between a Dagger and a Great Sword.</summary>
        private static void LoadLastItems()
        {
            var master = MasterManager.Instance;
            var contents = master.GetList<Content>();
            void Add(int id, ContentType type, int value, string name) => contents[id] = new Content { Id = id, TypeId = (int)type, TypeValue = value, Name = name };
            (int id, string name)[] items = [(1, "Potion"), (2, "Hi-Potion"), (3, "Phoenix Down"), (4, "Ether"), (5, "Antidote"), (6, "Eye Drops"), (7, "Gold Needle"), (8, "Maiden's Kiss"),
                (9, "Mallet"), (10, "Holy Water"), (11, "Tent"), (12, "Cottage"), (13, "Elixir"), (22, "Magic Lamp"), (23, "Flame Scroll"), (24, "Water Scroll"), (25, "Lightning Scroll")];
            foreach (var (id, name) in items) Add(id, ContentType.ITEM, id, name);
            master.GetList<JobGroup>()[1] = new JobGroup { JobIds = { 1 } };
            var hand = new PartsGroup { Equip1Possible = 1 };
            string[] weapons = ["Dagger", "Sword", "Great Sword"];
            for (int i = 0; i < weapons.Length; i++)
            {
                master.GetList<Weapon>()[i + 1] = new Weapon { Id = i + 1, EquipJobGroupId = 1, SortId = 1, Attack = 10 * (i + 1), PartsGroup = hand };
                Add(101 + i, ContentType.Weapon, i + 1, weapons[i]);
            }
            // A helm, two body armours (slot 3) and two pairs of gauntlets (slot 5), none worn.
            (string name, int slot, int defense)[] armors = [("Cap", 4, 5), ("Light Armour", 3, 4), ("Heavy Armour", 3, 8), ("Light Gloves", 5, 1), ("Heavy Gloves", 5, 2)];
            for (int i = 0; i < armors.Length; i++)
            {
                var parts = new PartsGroup { Equip3Possible = armors[i].slot == 3 ? 1 : 0, Equip4Possible = armors[i].slot == 4 ? 1 : 0, Equip5Possible = armors[i].slot == 5 ? 1 : 0 };
                master.GetList<Armor>()[i + 1] = new Armor { Id = i + 1, EquipJobGroupId = 1, SortId = 1, Defense = armors[i].defense, PartsGroup = parts };
                Add(201 + i, ContentType.Armor, i + 1, armors[i].name);
            }
            var hero = UserDataManager.Instance().GetMemberData(0);
            (hero.JobId, hero.DominantArm) = (1, EquipSlotType.Slot1);
            new OwnedItemClient().AddOwnedItem(102, 1);
            hero.EquipmentData[EquipSlotType.Slot1] = UserDataManager.Instance().normalOwnedItems[102];
        }
    }
}
