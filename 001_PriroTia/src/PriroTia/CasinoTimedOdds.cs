/*
 * Temporarily changes two values on every active table in the scene, the estimated value and the
 * max-bet multiplier, and later puts them back. Each Begin call snapshots the current values per
 * table, keyed by the table's GameObject instance id. It then stores that snapshot under the
 * request id and writes the new values. The matching Restore writes the snapshot back and drops
 * it. The Has methods report whether any session of either kind is open.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

namespace PriroTia;

internal static class CasinoTimedOdds
{
    /// <summary>
    /// Private field read by reflection and cast straight to float by ReadEstimatedValue.
    /// </summary>
    private static readonly FieldInfo s_estimatedValueField = typeof(GameBase).GetField(
        "estimatedValue",
        BindingFlags.Instance | BindingFlags.NonPublic)!;

    public static float ReadEstimatedValue(GameBase gameBase) =>
        (float)s_estimatedValueField.GetValue(gameBase)!;

    /// <summary>
    /// Maps each request id to the original values of its tables, keyed by instance id.
    /// </summary>
    private static readonly Dictionary<uint, Dictionary<int, float>> s_estimatedSessions = new();

    /// <summary>
    /// Inactive objects are excluded, so hidden tables are neither changed nor restored.
    /// </summary>
    private static GameBase[] FindAllGameBases() =>
        Object.FindObjectsByType<GameBase>(FindObjectsInactive.Exclude, FindObjectsSortMode.None);

    internal static GameBase[] FindAllGameBasesInScene() => FindAllGameBases();

    /// <summary>
    /// Sets every table to the same value, while the snapshot keeps each table's prior value.
    /// </summary>
    public static void BeginEstimatedUniformSession(uint priroTiaRequestId, float uniformValue)
    {
        Dictionary<int, float> snap = new();
        GameBase[] bases = FindAllGameBases();
        foreach (GameBase gameBase in bases)
        {
            if (!gameBase)
            {
                continue;
            }

            int id = gameBase.gameObject.GetInstanceID();
            snap[id] = ReadEstimatedValue(gameBase);
            gameBase.SetEstimatedValue(uniformValue);
        }

        // A second Begin with the same request id replaces the stored snapshot.
        s_estimatedSessions[priroTiaRequestId] = snap;
    }

    public static void BeginEstimatedScaleSession(uint priroTiaRequestId, float scale, float maxValue)
    {
        Dictionary<int, float> snap = new();
        GameBase[] bases = FindAllGameBases();
        foreach (GameBase gameBase in bases)
        {
            if (!gameBase)
            {
                continue;
            }

            int id = gameBase.gameObject.GetInstanceID();
            float cur = ReadEstimatedValue(gameBase);
            snap[id] = cur;
            // Scales each table's value and caps it. 0.4 with scale 1.5 and cap 0.9 becomes 0.6,
            // while 0.8 becomes 0.9.
            gameBase.SetEstimatedValue(Mathf.Min(cur * scale, maxValue));
        }

        s_estimatedSessions[priroTiaRequestId] = snap;
    }

    /// <summary>
    /// Unknown ids do nothing, so a second restore for the same id has no effect.
    /// </summary>
    public static void RestoreEstimatedSession(uint priroTiaRequestId)
    {
        if (!s_estimatedSessions.TryGetValue(priroTiaRequestId, out Dictionary<int, float> snap))
        {
            return;
        }

        GameBase[] bases = FindAllGameBases();
        foreach (GameBase gameBase in bases)
        {
            if (!gameBase)
            {
                continue;
            }

            int id = gameBase.gameObject.GetInstanceID();
            // Only tables in the snapshot are restored. Tables that appeared after Begin keep
            // their current value.
            if (snap.TryGetValue(id, out float value))
            {
                gameBase.SetEstimatedValue(value);
            }
        }

        _ = s_estimatedSessions.Remove(priroTiaRequestId);
    }

    private static readonly Dictionary<uint, Dictionary<int, double>> s_maxBetSessions = new();

    public static void BeginMaxBetScaleSession(uint priroTiaRequestId, double factor, double maxMultiplier)
    {
        Dictionary<int, double> snap = new();
        GameBase[] bases = FindAllGameBases();
        foreach (GameBase gameBase in bases)
        {
            if (!gameBase)
            {
                continue;
            }

            int id = gameBase.gameObject.GetInstanceID();
            double cur = gameBase.MaxBetOverrideMultiplier;
            snap[id] = cur;
            // Multiplies the multiplier and caps it. 1 with factor 4 and cap 3 becomes 3; 1 with
            // factor 2 becomes 2.
            gameBase.MaxBetOverrideMultiplier = Math.Min(cur * factor, maxMultiplier);
        }

        s_maxBetSessions[priroTiaRequestId] = snap;
    }

    public static void RestoreMaxBetSession(uint priroTiaRequestId)
    {
        if (!s_maxBetSessions.TryGetValue(priroTiaRequestId, out Dictionary<int, double> snap))
        {
            return;
        }

        GameBase[] bases = FindAllGameBases();
        foreach (GameBase gameBase in bases)
        {
            if (!gameBase)
            {
                continue;
            }

            int id = gameBase.gameObject.GetInstanceID();
            if (snap.TryGetValue(id, out double mult))
            {
                gameBase.MaxBetOverrideMultiplier = mult;
            }
        }

        _ = s_maxBetSessions.Remove(priroTiaRequestId);
    }

    /// <summary>
    /// True while any estimated-value snapshot waits for its restore.
    /// </summary>
    internal static bool HasAnyEstimatedSession() => s_estimatedSessions.Count > 0;

    internal static bool HasAnyMaxBetSession() => s_maxBetSessions.Count > 0;
}
