/* Stand-in for the games' singleton behaviour base: the instance is the live object of that type. */
namespace Il2CppSystem;

public class SingletonMonoBehaviour<T> : UnityEngine.MonoBehaviour where T : UnityEngine.MonoBehaviour
{
    public static T instance => FindObjectOfType<T>();
    public static T Instance => instance;
    public static bool isAvailable => instance != null;
}
