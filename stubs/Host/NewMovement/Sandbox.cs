/*
 * Stand-in for the NewMovement game's sandbox types that SpawnHelper names: the spawn menu and its
 * object database of spawnable enemies, the canvas that holds the menu, the debug zone spawned
 * enemies go under, the spawned-instance markers and the navmesh. Plain state.
 */
using UnityEngine;

namespace Sandbox
{
    public partial class SandboxProp : MonoBehaviour
    {
        public SpawnableObject sourceObject;
    }

    public partial class SandboxNavmesh : MonoSingleton<SandboxNavmesh>
    {
        public readonly List<Vector3> checkedPositions = new();

        public void EnsurePositionWithinBounds(Vector3 position) => checkedPositions.Add(position);
    }
}

namespace Sandbox.Arm
{
    public partial class SandboxArm : MonoBehaviour
    {
        public static GoreZone debugZone;
    }
}

public partial class GoreZone : MonoBehaviour { }

public partial class EnemySpawnableInstance : MonoBehaviour
{
    public SpawnableObject sourceObject;
}

public partial class SpawnableObject : UnityEngine.Object
{
    public enum SpawnableObjectDataType { Enemy }

    public SpawnableObjectDataType spawnableObjectType;
    public string enemyType;
    public GameObject gameObject;
}

public partial class SpawnableObjectsDatabase
{
    public SpawnableObject[] enemies;
}

public partial class SpawnMenu : MonoSingleton<SpawnMenu>
{
    private SpawnableObjectsDatabase objects;
}

public partial class CanvasController : MonoSingleton<CanvasController> { }
