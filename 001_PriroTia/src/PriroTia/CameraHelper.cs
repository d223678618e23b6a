/*
 * Finds the gameplay camera controller by trying the singleton, then the player's cc, then a scene
 * search, and returns it only if its cam is set.
 */
using UnityEngine;
using Object = UnityEngine.Object;

namespace PriroTia;

internal static class CameraHelper
{
    public static CameraController? Get()
    {
        var byInstance = MonoSingleton<CameraController>.Instance;
        if (byInstance != null && byInstance.cam != null)
        {
            return byInstance;
        }

        var byPlayer = GameHelper.Player?.cc;
        if (byPlayer != null && byPlayer.cam != null)
        {
            return byPlayer;
        }

        byInstance ??= Object.FindObjectOfType<CameraController>();
        return byInstance?.cam != null ? byInstance : null;
    }
}
