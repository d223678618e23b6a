/* Stand-in for the singleton bases of the game under Il2CppScheduleOne: the instance is the live object of that type. */
using UnityEngine;

namespace Il2CppScheduleOne.DevUtilities;

public partial class PlayerSingleton<T> : MonoBehaviour where T : MonoBehaviour
{
    public static T Instance => FindObjectOfType<T>();
}

public partial class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
    public static T Instance => FindObjectOfType<T>();
}

public partial class NetworkSingleton<T> : MonoBehaviour where T : MonoBehaviour
{
    public static T Instance => FindObjectOfType<T>();
}
