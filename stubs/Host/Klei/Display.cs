/*
 * Stand-in for the colony game's on-screen messages: each message shown is kept, last one last,
 * with its title, text, signed amount and the place it was shown at (none: the screen's corner).
 */
using UnityEngine;

public static partial class ScreenMessages
{
    public partial record Message(string title, string text, float amount, Vector3? at);

    public static readonly List<Message> Shown = new();

    public static void Show(string title, string text, float amount, Vector3? at) => Shown.Add(new Message(title, text, amount, at));
}
