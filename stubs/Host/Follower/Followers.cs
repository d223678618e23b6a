/*
 * Stand-in for the FollowerBrain game's cult: follower data (alive, dead, data only), brains with
 * thoughts, stats and tasks, the spawned Follower objects, the follower manager, the species
 * table, the corpses, cult faith and its bar, location managers, and the game's save data
 * (DataManager, a global name that the `Mimic.*` family's stand-in shares).
 */
using Lamb.UI;
using Spine.Unity;
using UnityEngine;

/// <summary>
/// Follower records are held as plain, readable state: FollowerInfo.NewCharacter numbers each new
/// follower by incrementing the static LastID, and FollowerBrain.GetOrCreateBrain matches brains to
/// an info object by reference in the static AllBrains list, adding a brain the first time one is
/// asked for. FollowerManager.CreateNewFollower adds the info to DataManager.Instance.Followers if
/// it is not already there, builds a GameObject with a Follower and a SkeletonAnimation, attaches
/// the brain and then raises OnFollowerAdded with the ID. The sleep and poop helpers work only on
/// followers in that save list whose HP is above 0. DataManager.Instance must be set before any
/// FollowerManager call that reads the save list. Thoughts, adorations and curse state are recorded
/// on the brain and its info so that they can be read back.
/// </summary>
public enum Thought { None, Malnourished, Ill, GotTheCure_KnowIll, GotTheCure_Unaware, Dissenter, Reeducated, BrainwashedOther }

public enum FollowerRole { Worshipper, Worker, Lumberjack }

public enum FollowerOutfitType { Follower, Builder }

public enum WorkerPriority { None, Work }

public partial class FollowerInfo
{
    public static int LastID;

    public int ID;
    public string Name;
    public FollowerLocation Location;
    public float HP = 100f;
    public float Faith, Satiation, Starvation;
    public Thought CursedState;
    public int XPLevel = 1;
    public int Age, LifeExpectancy;
    public int SkinCharacter, SkinColour, SkinVariation;
    public string SkinName;
    public FollowerRole FollowerRole;
    public FollowerOutfitType Outfit;
    public WorkerPriority WorkerPriority;

    /// <summary>A new follower with the next free ID.</summary>
    public static FollowerInfo NewCharacter(FollowerLocation location, string name) =>
        new() { ID = ++LastID, Location = location, Name = name };
}

public partial class FollowerBrainStats
{
    public float Adoration;
    public float MAX_ADORATION = 100f;
    public float Reeducation;
    public bool WorkerBeenGivenOrders;
}

public partial class FollowerTask
{
    public bool BlockThoughts;
}

public partial class SimFollower(FollowerBrain brain)
{
    public FollowerBrain Brain = brain;
}

public partial class FollowerBrain
{
    public enum AdorationActions { BlessedbyAltar, LevelUp }

    public static readonly List<FollowerBrain> AllBrains = new();

    public FollowerInfo Info;
    public FollowerBrainStats Stats = new();
    public FollowerTask CurrentTask;
    public bool LeavingCult;
    public bool Sleeping;
    public int TaskChecks;
    public readonly List<Thought> Thoughts = new();
    public readonly List<AdorationActions> Adorations = new();

    public static FollowerBrain GetOrCreateBrain(FollowerInfo info)
    {
        FollowerBrain brain = AllBrains.Find(b => b.Info == info);
        if (brain == null) AllBrains.Add(brain = new FollowerBrain { Info = info });
        return brain;
    }

    /// <summary>The structure a follower leaves when it poops.</summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public StructureBrain.TYPES GetPoopType() => StructureBrain.TYPES.POOP;

    public bool HasThought(Thought thought) => Thoughts.Contains(thought);
    public void AddThought(Thought thought, bool internalThought = false, bool forced = false) => Thoughts.Add(thought);
    public void RemoveThought(Thought thought, bool notify) => Thoughts.Remove(thought);

    public void RemoveCurseState(Thought thought)
    {
        if (Info.CursedState == thought) Info.CursedState = Thought.None;
    }

    public void MakeSick(bool showNotification)
    {
        AddThought(Thought.Ill);
        Info.CursedState = Thought.Ill;
    }

    public void MakeDissenter(bool showNotification)
    {
        AddThought(Thought.Dissenter);
        Info.CursedState = Thought.Dissenter;
    }

    /// <summary>Records the action; a LevelUp raises the follower's level.</summary>
    public void AddAdoration(AdorationActions action, Action onFinish = null)
    {
        Adorations.Add(action);
        if (action == AdorationActions.LevelUp) Info.XPLevel++;
    }

    public void LevelDown() => Info.XPLevel--;
    public void ResetStats() => Stats = new FollowerBrainStats();
    public void CompleteCurrentTask() => CurrentTask = null;
    public void CheckChangeTask() => TaskChecks++;
}

public partial class AdorationUI
{
    public BarController BarController = new();
}

public partial class Follower : MonoBehaviour
{
    public FollowerBrain Brain;
    public SkeletonAnimation Spine;
    public AdorationUI AdorationUI = new();

    public void SetOutfit(FollowerOutfitType outfit, bool hooded, Thought thought) => Brain.Info.Outfit = outfit;

    /// <summary>The follower dies: its HP goes to 0, the death animation plays and its loop stays.</summary>
    public void DieWithAnimation(string animation, string loop)
    {
        Brain.Info.HP = 0f;
        Spine.AnimationState.SetAnimation(0, animation, false);
        Spine.AnimationState.SetAnimation(0, loop, true);
    }
}

public static partial class FollowerManager
{
    public static Action<int> OnFollowerAdded;
    public static readonly List<int> UniqueFollowers = new();
    public static readonly Dictionary<FollowerLocation, List<SimFollower>> SimFollowers = new();

    public static Follower FindFollowerByID(int id) =>
        UnityEngine.Object.FindObjectsOfType<Follower>().FirstOrDefault(f => f.Brain?.Info.ID == id);

    public static FollowerInfo FindFollowerInfo(int id) => DataManager.Instance.Followers.Find(f => f.ID == id);

    public static void TryAddUniqueFollower(int id)
    {
        if (!UniqueFollowers.Contains(id)) UniqueFollowers.Add(id);
    }

    public static List<SimFollower> SimFollowersAtLocation(FollowerLocation location)
    {
        if (!SimFollowers.TryGetValue(location, out List<SimFollower> list)) SimFollowers[location] = list = new();
        return list;
    }

    /// <summary>Enrolls the follower and puts its object into the world at the position.</summary>
    public static Follower CreateNewFollower(FollowerInfo info, Vector3 position, bool followPlayer = false)
    {
        if (!DataManager.Instance.Followers.Contains(info)) DataManager.Instance.Followers.Add(info);
        var obj = new GameObject(info.Name);
        obj.transform.position = position;
        Follower follower = obj.AddComponent<Follower>();
        follower.Spine = obj.AddComponent<SkeletonAnimation>();
        follower.Brain = FollowerBrain.GetOrCreateBrain(info);
        OnFollowerAdded?.Invoke(info.ID);
        return follower;
    }

    private static IEnumerable<FollowerBrain> LivingBrains() =>
        DataManager.Instance.Followers.Where(f => f.HP > 0).Select(FollowerBrain.GetOrCreateBrain).ToList();

    public static void MakeAllFollowersFallAsleep()
    {
        foreach (FollowerBrain brain in LivingBrains()) brain.Sleeping = true;
    }

    /// <summary>Each living follower leaves the structure its brain's GetPoopType names, where it is.</summary>
    public static void MakeAllFollowersPoopOrVomit()
    {
        foreach (FollowerBrain brain in LivingBrains())
            StructureManager.Structures.Add(new StructureBrain { Data = { Type = brain.GetPoopType(), Location = brain.Info.Location } });
    }
}

public partial class LocationManager : MonoBehaviour
{
    public static readonly Dictionary<FollowerLocation, LocationManager> LocationManagers = new();
}

public partial class BiomeBaseManager : MonoBehaviour
{
    public static BiomeBaseManager Instance;
    public GameObject RecruitSpawnLocation;

    private void Awake() => Instance = this;
}

public partial class CultFaithManager : MonoBehaviour
{
    public static CultFaithManager Instance;
    public static float StaticFaith;
    public BarController BarController = new();

    private void Awake() => Instance = this;
}

public partial class DeadWorshipper : MonoBehaviour
{
    public static readonly List<DeadWorshipper> DeadWorshippers = new();

    public FollowerInfo followerInfo;
    public SkeletonAnimation Spine;
    public Structure Structure;
    public bool BodyHidden;

    public void HideBody() => BodyHidden = true;
    public void RemoveWorshipper() => DeadWorshippers.Remove(this);
}

public partial class WorshipperData
{
    public static WorshipperData Instance;

    public partial class CharacterSkin
    {
        public string Skin;
    }

    public partial class SlotAndColour { }

    public partial class SkinAndData
    {
        public string Title;
        public List<CharacterSkin> Skin = new();
        public List<SlotAndColour> SlotAndColours = new();

        public bool Contains(string skinName) => Skin.Any(s => s.Skin == skinName);
    }

    public List<SkinAndData> Characters = new();

    public string GetSkinNameFromIndex(int index) => Characters[index].Skin[0].Skin;

    public SkinAndData GetColourData(string skinName) => Characters.Find(c => c.Contains(skinName));
}

/// <summary>Stand-in for the game's list helper.</summary>
public static partial class ListExtensions
{
    public static int RandomIndex<T>(this List<T> list) => UnityEngine.Random.Range(0, list.Count);
}

public partial class UIManager
{
    public static UIManager Instance;
    public UIMenuBase CurrentMenu;
}

public partial class DataManager
{
    public static DataManager Instance;
    public static readonly HashSet<string> UnlockedFollowerSkins = new();
    public static readonly HashSet<string> BlackList = new();

    public List<FollowerInfo> Followers = new();
    public List<FollowerInfo> Followers_Dead = new();
    public List<int> Followers_Dead_IDs = new();
    public int[] LastUsedSermonRitualDayIndex = [];
    public int CurrentRunWeaponLevel;
    public int CurrentRunCurseLevel;
    public bool EnabledSpells;
    public bool GetFirstFollower;
    public bool HasBuiltShrine1;

    public static bool GetFollowerSkinUnlocked(string skin) => UnlockedFollowerSkins.Contains(skin);
    public static bool OnBlackList(string skin) => BlackList.Contains(skin);
    public static void SetFollowerSkinUnlocked(string skin) => UnlockedFollowerSkins.Add(skin);
}
