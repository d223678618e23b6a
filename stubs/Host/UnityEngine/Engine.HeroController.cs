/*
 * Stand-in for the engine members the HeroController family calls: 2D bodies, colliders and
 * queries (each collider a circle at its transform), layers and tag checks, renderers and
 * primitives, animators, delayed Destroy, stopping a coroutine, searches that include inactive
 * objects, the main and orthographic camera, scenes and their loading, asset bundles, and the
 * RectTransform that a UI Image brings.
 */
using System.Collections;

namespace UnityEngine
{
    public partial struct Vector2
    {
        public static Vector2 one => new(1, 1);
        public static Vector2 up => new(0, 1);
        public static Vector2 down => new(0, -1);
        public static Vector2 left => new(-1, 0);
        public static Vector2 right => new(1, 0);

        public static implicit operator Vector2(Vector3 v) => new(v.x, v.y);
        public static implicit operator Vector3(Vector2 v) => new(v.x, v.y, 0);
        public override string ToString() => $"({x:F2}, {y:F2})";
    }

    public partial struct Color
    {
        public static Color yellow => new(1, 0.92f, 0.016f);
    }

    public enum ForceMode2D { Force, Impulse }

    public partial class Rigidbody2D : Component
    {
        public Vector2 velocity;
        public float angularVelocity;
        public float mass = 1f;
        public float gravityScale = 1f;

        /// <summary>An impulse changes the velocity by force / mass; a force is kept for the next step.</summary>
        public void AddForce(Vector2 force, ForceMode2D mode)
        {
            if (mode == ForceMode2D.Impulse) velocity = new Vector2(velocity.x + force.x / mass, velocity.y + force.y / mass);
            else pendingForce = new Vector2(pendingForce.x + force.x, pendingForce.y + force.y);
        }

        public Vector2 pendingForce;
    }

    public partial class Collider2D : Behaviour
    {
        public bool isTrigger;
        public float radius = 0.5f;
    }

    public partial struct LayerMask
    {
        public int value;

        public static implicit operator LayerMask(int mask) => new() { value = mask };
        public static implicit operator int(LayerMask mask) => mask.value;
    }

    public partial struct RaycastHit2D
    {
        public Collider2D collider;
        public float distance;

        public static implicit operator bool(RaycastHit2D hit) => hit.collider != null;
    }

    public static partial class Physics2D
    {
        private static IEnumerable<Collider2D> Colliders(int layerMask) =>
            Object.FindObjectsOfType<Collider2D>().Where(c => c.enabled && c.gameObject.activeInHierarchy && (layerMask & (1 << c.gameObject.layer)) != 0);

        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius) =>
            Colliders(~0).Where(c => Distance(c.transform.position, point) <= radius + c.radius).ToArray();

        /// <summary>The nearest collider on the mask whose circle the ray enters within the distance.</summary>
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            float length = MathF.Sqrt(direction.x * direction.x + direction.y * direction.y);
            var dir = new Vector2(direction.x / length, direction.y / length);
            RaycastHit2D nearest = default;
            foreach (Collider2D c in Colliders(layerMask))
            {
                Vector2 centre = c.transform.position;
                float along = (centre.x - origin.x) * dir.x + (centre.y - origin.y) * dir.y;
                float across = Distance(new Vector2(origin.x + dir.x * along, origin.y + dir.y * along), centre);
                if (across > c.radius) continue;
                float enter = Math.Max(0f, along - MathF.Sqrt(c.radius * c.radius - across * across));
                if (along + c.radius < 0 || enter > distance || (nearest && nearest.distance <= enter)) continue;
                nearest = new RaycastHit2D { collider = c, distance = enter };
            }
            return nearest;
        }

        private static float Distance(Vector2 a, Vector2 b) => MathF.Sqrt((a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y));
    }

    public partial class Material
    {
        public Color color = Color.white;
    }

    public partial class Renderer : Component
    {
        public bool enabled = true;
        public bool isVisible => enabled && gameObject.activeInHierarchy;
        public Material material = new();
    }

    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }

    public partial class RuntimeAnimatorController : Object { }

    public partial class Animator : Behaviour
    {
        public RuntimeAnimatorController runtimeAnimatorController;
    }

    public partial class Camera
    {
        public float orthographicSize = 5f;

        /// <summary>The first enabled camera tagged MainCamera.</summary>
        public static Camera main => FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.gameObject.CompareTag("MainCamera"));
    }

    public sealed partial class GameObject
    {
        public int layer;

        public T[] GetComponents<T>() where T : class => components.OfType<T>().ToArray();

        /// <summary>Every live object is in the active scene; a destroyed one, or a prefab asset, in none.</summary>
        public SceneManagement.Scene scene => destroyed || asset ? default : SceneManagement.SceneManager.GetActiveScene();

        /// <summary>A new object with a renderer.</summary>
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var primitive = new GameObject(type.ToString());
            primitive.AddComponent<Renderer>();
            return primitive;
        }
    }

    public partial class Component
    {
        public T[] GetComponents<T>() where T : class => gameObject.GetComponents<T>();
    }

    public partial class Object
    {
        private static readonly List<(Object target, float at)> s_dueDestroys = new();

        /// <summary>Destroys the object once t seconds of game time have passed.</summary>
        public static void Destroy(Object obj, float t)
        {
            if (FindObjectOfType<DelayedDestroyer>() == null) new GameObject("Delayed Destroys").AddComponent<DelayedDestroyer>();
            s_dueDestroys.Add((obj, Time.time + t));
        }

        private sealed class DelayedDestroyer : MonoBehaviour
        {
            private void Update()
            {
                foreach ((Object target, float at) due in s_dueDestroys.Where(d => Time.time >= d.at).ToArray())
                {
                    s_dueDestroys.Remove(due);
                    Destroy(due.target);
                }
            }
        }
    }

    public partial class MonoBehaviour
    {
        public void StopCoroutine(Coroutine routine) => s_running.Remove(routine);
    }

    public partial class AsyncOperation
    {
        public float progress = 1f;
        public bool isDone = true;

        /// <summary>The operation is done when it is made, so a handler runs when it is added.</summary>
        public event Action<AsyncOperation> completed
        {
            add => value(this);
            remove { }
        }
    }

    public partial class AssetBundle : Object
    {
        public bool unloaded;

        /// <summary>A bundle for a file that exists; null for one that doesn't.</summary>
        public static AssetBundle LoadFromFile(string path) => File.Exists(path) ? new AssetBundle() : null;

        public void Unload(bool unloadAllLoadedObjects) => unloaded = true;
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public partial struct Scene
    {
        public string name;

        public bool isLoaded => name != null && SceneManager.s_loaded.Contains(name);

        public bool IsValid() => name != null;

        /// <summary>The live objects without a parent; only the active scene holds any.</summary>
        public GameObject[] GetRootGameObjects() =>
            name != null && name == SceneManager.s_active ? Object.FindObjectsOfType<GameObject>().Where(g => g.transform.parent == null).ToArray() : [];
    }

    public static partial class SceneManager
    {
        internal static string s_active = "Scene";
        internal static readonly List<string> s_loaded = new() { "Scene" };

        public static Scene GetActiveScene() => new() { name = s_active };

        public static Scene GetSceneByName(string name) => s_loaded.Contains(name) ? new Scene { name = name } : default;

        /// <summary>Loads at once: the scene is loaded when the operation is made.</summary>
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single) s_loaded.Clear();
            if (!s_loaded.Contains(sceneName)) s_loaded.Add(sceneName);
            if (mode == LoadSceneMode.Single) s_active = sceneName;
            return new AsyncOperation();
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            s_loaded.Remove(sceneName);
            return new AsyncOperation();
        }

        /// <summary>The world's scene, loaded and active.</summary>
        public static void SetWorldScene(string sceneName)
        {
            s_loaded.Clear();
            s_loaded.Add(sceneName);
            s_active = sceneName;
        }
    }
}

namespace UnityEngine.UI
{
    public partial class CanvasScaler
    {
        public enum ScreenMatchMode { MatchWidthOrHeight, Expand, Shrink }
        public ScreenMatchMode screenMatchMode;
    }

    public partial class Image
    {
        /// <summary>A UI graphic lives on a RectTransform.</summary>
        private void Awake()
        {
            if (GetComponent<RectTransform>() == null) gameObject.AddComponent<RectTransform>();
        }
    }
}

namespace UnityEngine
{
    public partial class Object
    {
        /// <summary>A copy of a GameObject with its components and children, at the top of the hierarchy (of another object, its fields).</summary>
        public static T Instantiate<T>(T original) where T : Object => original is GameObject ? (T)Instantiate((Object)original, null) : CopyFields(original);
    }
}
