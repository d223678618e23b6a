/*
 * Stand-in for the in-game terminal and the player movement of the game CCMod patches (global
 * namespace). The terminal keeps every line it shows; ExecuteCommand shows the typed line and runs
 * the console command it names.
 */
using UnityEngine;

public partial class Terminal : MonoBehaviour
{
    public static Terminal instance;

    /// <summary>Every line shown, oldest first.</summary>
    public static readonly List<(string text, Color color)> Lines = new();

    private void Awake() => instance = this;

    private static void AddLine(string text, Color color)
    {
        lock (Lines) Lines.Add((text, color));
        Console.WriteLine("[terminal] " + text);
    }

    public void ExecuteCommand(string command, string[] parameters)
    {
        AddLine("> " + string.Join(" ", new[] { command }.Concat(parameters)), Color.white);
        RunCommand(command, parameters);
    }
}

public partial class PlayerMovement : MonoBehaviour
{
    public float m_moveSpeedMultiplier = 1f;

    public float GetMoveSpeedMultiplier() => m_moveSpeedMultiplier;
}
