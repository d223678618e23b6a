/*
 * Stand-in for the engine's player loop: the host program calls RunFrame about 60 times a second.
 * Each frame advances Time, starts new behaviours and calls FixedUpdate (one physics step),
 * Update and OnGUI on every enabled one, then LateUpdate on each; an exception one of them throws
 * is logged.
 */
using System.Reflection;
using UnityEngine;

namespace StandIn;

public static class Engine
{
    private const BindingFlags ANY = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

    public const float FRAME_SECONDS = 1f / 60f;

    public static void RunFrame(float deltaTime = FRAME_SECONDS)
    {
        Time.deltaTime = deltaTime;
        Time.time += deltaTime;
        Time.unscaledTime += deltaTime;
        Time.unscaledDeltaTime = deltaTime;
        Time.frameCount++;
        foreach (MonoBehaviour behaviour in UnityEngine.Object.Live.OfType<MonoBehaviour>().ToArray())
        {
            if (behaviour.destroyed || !behaviour.enabled || behaviour.gameObject?.activeInHierarchy != true) continue;
            if (!behaviour.started)
            {
                behaviour.started = true;
                Call(behaviour, "Start");
            }
            Call(behaviour, "FixedUpdate");
            Call(behaviour, "Update");
            Call(behaviour, "OnGUI");
        }
        foreach (MonoBehaviour behaviour in UnityEngine.Object.Live.OfType<MonoBehaviour>().Where(b => b.started && !b.destroyed && b.enabled && b.gameObject?.activeInHierarchy == true).ToArray()) Call(behaviour, "LateUpdate");
    }

    /// <summary>
    /// Runs frames until the callback says stop or the frame limit is reached; in real time each
    /// frame also waits its 16 ms, so that other threads (the network) get their turn.
    /// </summary>
    public static void RunUntil(Func<bool> done, int maxFrames = 600, bool realTime = false)
    {
        for (int i = 0; i < maxFrames && !done(); i++)
        {
            RunFrame();
            if (realTime) Thread.Sleep(16);
        }
    }

    /// <summary>As in the engine, an exception that a behaviour's method throws is logged and the loop goes on.</summary>
    internal static void Call(object target, string method)
    {
        try { target.GetType().GetMethod(method, ANY, Type.EmptyTypes)?.Invoke(target, null); }
        catch (TargetInvocationException ex) { Debug.LogError(ex.InnerException); }
    }
}
