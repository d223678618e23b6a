/*
 * Stand-in for the FollowerBrain game's crusades: the biome generator and its rooms
 * (MMBiomeGeneration), the generated room (MMRoomGeneration), enemy units, the enemies that carry
 * spawn lists, the patroller and its hit flashes, the onboarding panel, the spawner, the object
 * pool, the room chest, loot, the mini map (MMTools), the room manager and the trip back to base.
 */
using MMRoomGeneration;
using Spine.Unity;
using UnityEngine;

namespace MMBiomeGeneration
{
    public partial class BiomeRoom
    {
        public static readonly List<BiomeRoom> Rooms = new();

        public int x, y;
        public bool IsBoss;
        public bool Completed;
        public GenerateRoom generateRoom;

        public static BiomeRoom GetRoom(int x, int y) => Rooms.Find(r => r.x == x && r.y == y);
    }

    public partial class BiomeGenerator : MonoBehaviour
    {
        public static BiomeGenerator Instance;

        public BiomeRoom CurrentRoom;
        private int StartX, StartY;
        /// <summary>The demons spawned: type and the follower each stands for.</summary>
        public readonly List<(int type, int followerId)> Demons = new();

        private void Awake() => Instance = this;

        public static void ChangeRoom(Vector2Int direction) =>
            Instance.CurrentRoom = BiomeRoom.GetRoom(Instance.CurrentRoom.x + direction.x, Instance.CurrentRoom.y + direction.y);

        public static void ChangeRoom(int x, int y) => Instance.CurrentRoom = BiomeRoom.GetRoom(x, y);

        public static Vector3 GetRandomPositionInIsland() => new(UnityEngine.Random.Range(-5f, 5f), UnityEngine.Random.Range(-5f, 5f), 0f);

        public void SpawnDemon(int type, int followerId) => Demons.Add((type, followerId));
    }
}

namespace MMRoomGeneration
{
    public partial class GenerateRoom : MonoBehaviour { }
}

namespace MMTools
{
    public partial class ActivateMiniMap : MonoBehaviour
    {
        public static bool DisableTeleporting;
    }
}

public partial class UnitObject : MonoBehaviour
{
    public bool IsBoss;
    public bool CanHaveModifier = true;
    public bool HasModifier;

    public Health health => GetComponent<Health>();

    public void RemoveModifier() => HasModifier = false;
}

/// <summary>A unit that flashes its spine flashes when its health is hit.</summary>
public partial class EnemyPatroller : UnitObject
{
    public SimpleSpineFlash[] SimpleSpineFlashes = [];

    private void OnEnable() => health.OnHit += OnHit;

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private void OnHit(GameObject attacker)
    {
        foreach (SimpleSpineFlash flash in SimpleSpineFlashes) flash.FlashFillRed(0.5f);
    }
}

public partial class SimpleSpineFlash : MonoBehaviour
{
    public SkeletonAnimation Spine;
    public bool FlashingRed;
    private Coroutine cFlashFillRoutine;
    private Coroutine fadeRoutine;

    /// <summary>Tints the skeleton red by the amount.</summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void FlashFillRed(float amount)
    {
        FlashingRed = true;
        Spine.Skeleton.SetColor(new Color(1f, 1f - amount, 1f - amount));
    }
}

public partial class EnemyOnboarding : MonoBehaviour
{
    public bool Shown;

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private void OnEnable() => Shown = true;
}

public partial class EnemyScout : UnitObject
{
    public List<GameObject> EnemiesToSpawn;
}

public partial class EnemyGuardian1 : UnitObject
{
    public List<GameObject> Enemies;
}

public partial class EnemyGuardian2 : UnitObject
{
    public List<GameObject> EnemyToSpawn;
}

public partial class EnemyMiniGuardian1 : UnitObject
{
    public List<GameObject> Enemies;
}

public partial class DropLootOnDeath : MonoBehaviour
{
    public InventoryItem.ITEM_TYPE LootToDrop;
    public bool GiveXP = true;
}

public partial class ObjectPool : MonoBehaviour
{
    public static ObjectPool instance;

    /// <summary>The pool of copies kept for each prefab.</summary>
    public Dictionary<GameObject, List<GameObject>> pooledObjects = new();
    /// <summary>The prefab each live copy came from.</summary>
    public Dictionary<GameObject, GameObject> spawnedObjects = new();

    private void Awake() => instance = this;
}

public static partial class ObjectPoolExtensions
{
    public static void CreatePool(this GameObject prefab, int initialPoolSize, bool setParent) => ObjectPool.instance.pooledObjects[prefab] = new();
}

public static partial class EnemySpawner
{
    public static bool Preloaded;

    public static void Preload() => Preloaded = true;

    /// <summary>A live copy of the prefab at the position under the parent, at its full health.</summary>
    public static GameObject Create(Vector3 position, Transform parent, GameObject prefab)
    {
        var enemy = (GameObject)UnityEngine.Object.Instantiate(prefab, parent);
        enemy.transform.position = position;
        if (enemy.TryGetComponent(out Health health)) health.HP = health.totalHP;
        enemy.SetActive(true);
        return enemy;
    }
}

public partial class Interaction_Chest : MonoBehaviour
{
    public static Interaction_Chest Instance;
    /// <summary>The enemies to beat before the chest opens.</summary>
    public List<Health> Enemies = new();

    private void Awake() => Instance = this;

    public void AddEnemy(Health health) => Enemies.Add(health);
}

public partial class RoomManager : MonoBehaviour
{
    public static RoomManager Instance;
    public int Placements;

    private void Awake() => Instance = this;

    public void PlaceAndPositionPlayer() => Placements++;
}

public partial class GameManager
{
    /// <summary>The scene the last trip back to base went to.</summary>
    public static string ShipScene;

    public static void ToShip(string scene) => ShipScene = scene;
}
