/*
 * Stand-in for the engine's immediate-mode GUI as the room-drafting family calls it: GUI.Label
 * keeps the labels drawn in the current frame (position and text), GUIStyle holds its settings,
 * Screen its size; GameObject.Find resolves a path ("/Root/Child/Grandchild").
 */
namespace UnityEngine;

public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

public partial class GUIStyle
{
    public TextAnchor alignment { get; set; }
    public int fontSize { get; set; }
    public bool richText { get; set; }
}

public static partial class Screen
{
    public static int width { get; set; } = 1920;
}

public static partial class GUI
{
    private static readonly List<(int frame, Rect position, string text)> s_labels = new();

    /// <summary>The labels drawn in the current frame, in the order drawn.</summary>
    public static IEnumerable<(Rect position, string text)> Labels => s_labels.Where(l => l.frame == Time.frameCount).Select(l => (l.position, l.text));

    public static void Label(Rect position, string text, GUIStyle style)
    {
        s_labels.RemoveAll(l => l.frame != Time.frameCount);
        s_labels.Add((Time.frameCount, position, text));
    }
}

public sealed partial class GameObject
{
    /// <summary>The live object at the end of the path; a leading '/' means the first name is a root.</summary>
    private static GameObject FindPath(string path)
    {
        string[] names = path.TrimStart('/').Split('/');
        return Live.OfType<GameObject>().FirstOrDefault(g => !g.destroyed && Matches(g.transform, names, names.Length - 1, path.StartsWith('/')));
    }

    private static bool Matches(Transform t, string[] names, int i, bool rooted)
    {
        if (t == null || t.gameObject.name != names[i]) return false;
        if (i == 0) return !rooted || t.parent == null;
        return Matches(t.parent, names, i - 1, rooted);
    }
}
