/* Stand-in for UnityEngine's Sprite, Camera, GameObject.Find, Object.Instantiate and the scene, event-system, event and UI namespaces the mod names. */
namespace UnityEngine
{
    public partial class Sprite : Object { }

    public partial class Camera : Behaviour
    {
        public float fieldOfView = 60f;
    }

    public sealed partial class GameObject
    {
        public static GameObject Find(string name) => name.Contains('/') ? FindPath(name) : Live.OfType<GameObject>().FirstOrDefault(g => g.name == name);
    }

    public partial class Object
    {
        /// <summary>A copy of the original with its components and children, at the given place.</summary>
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation) => Instantiate(original, position, rotation, null);
    }
}

namespace UnityEngine.SceneManagement
{
    public static partial class SceneManager { }
}

namespace UnityEngine.EventSystems
{
    public partial class EventSystem : Behaviour { }
}

namespace UnityEngine.Events
{
    public partial class UnityEvent { }
}

namespace UnityEngine.UI
{
    public partial class Graphic : Behaviour { }
}
