/* Stand-in for the engine members the `Mimic.*` family calls: physics gravity, transform turns,
 * object searches and coroutines (stepped once a frame by a hidden behaviour). */
using System.Collections;

namespace UnityEngine;

public static partial class Physics
{
    public static Vector3 gravity { get; set; } = new(0, -9.81f, 0);
}

public enum Space { World, Self }

public partial class Transform
{
    public Vector3 eulerAngles;
    /// <summary>
    /// Always (1, 0, 0) in this stub, unlike Unity, where it follows the transform's rotation.
    /// </summary>
    public Vector3 right => new(1, 0, 0);

    public void SetParent(Transform newParent, bool worldPositionStays) => parent = newParent;
    public void Rotate(float x, float y, float z, Space relativeTo) => eulerAngles += new Vector3(x, y, z);
}

public partial struct Quaternion
{
    /// <summary>
    /// Raw components here, unlike Unity, which converts the rotation to Euler degrees.
    /// </summary>
    public Vector3 eulerAngles => new(x, y, z);
}

public partial class Object
{
    public static T[] FindObjectsOfType<T>() where T : Object => Live.OfType<T>().Where(o => !o.destroyed).ToArray();
    public static T FindAnyObjectByType<T>() where T : Object => FindObjectOfType<T>();
}

public partial class WaitForSeconds(float seconds)
{
    internal readonly float until = Time.time + seconds;
}

public partial class Coroutine(IEnumerator routine)
{
    internal readonly IEnumerator routine = routine;
}

public partial class MonoBehaviour
{
    private static readonly List<Coroutine> s_running = new();

    public Coroutine StartCoroutine(IEnumerator routine)
    {
        if (FindObjectOfType<CoroutineRunner>() == null) new GameObject("Coroutines").AddComponent<CoroutineRunner>();
        var coroutine = new Coroutine(routine) { owner = this };
        s_running.Add(coroutine);
        return coroutine;
    }

    private sealed class CoroutineRunner : MonoBehaviour
    {
        private void Update()
        {
            foreach (Coroutine c in s_running.ToArray())
                if (!(c.routine.Current is WaitForSeconds w && Time.time < w.until) && !c.routine.MoveNext()) s_running.Remove(c);
        }
    }
}
