/* Stand-in for MelonLoader's coroutines: they run on the engine stand-in's frame loop. */
using System.Collections;
using UnityEngine;

namespace MelonLoader;

public static partial class MelonCoroutines
{
    private static Host s_host;

    public static object Start(IEnumerator routine)
    {
        if (s_host == null) s_host = new GameObject("MelonCoroutines").AddComponent<Host>();
        return s_host.StartCoroutine(routine);
    }

    private sealed class Host : MonoBehaviour { }
}
