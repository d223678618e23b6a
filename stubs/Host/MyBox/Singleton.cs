/* Stand-in for the MyBox utility library's Singleton: the live instance of a behaviour type. */
namespace MyBox;

public partial class Singleton<T> : UnityEngine.MonoBehaviour where T : UnityEngine.MonoBehaviour
{
    public static T Instance => FindObjectOfType<T>();
}
