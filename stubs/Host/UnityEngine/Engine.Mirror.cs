/*
 * Stand-in for the engine members the Mirror family calls: object searches by type in the loaded
 * scene (a prefab asset is in none), copies of assets, rigidbodies, vector and rotation math, the
 * immediate-mode GUI's skin, styles, measures (a monospace font: each character is half the font
 * size wide, a line 1.34 font sizes high), tinted textures and the current event (OnGUI runs on
 * Repaint), and the attribute that runs a method when the game starts.
 */
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public partial class ScriptableObject : Object { }

    public enum FindObjectsInactive { Exclude, Include }

    public partial class Rigidbody : Component
    {
        public Vector3 linearVelocity { get; set; }
        public Vector3 angularVelocity { get; set; }
    }

    public partial class Object
    {
        /// <summary>The objects in loaded scenes (not assets); inactive ones only when asked.</summary>
        public static T[] FindObjectsByType<T>(FindObjectsInactive findObjectsInactive, FindObjectsSortMode sortMode) where T : Object =>
            Live.OfType<T>().Where(o => !o.destroyed && SceneOf(o).IsValid()
                && (findObjectsInactive == FindObjectsInactive.Include || o is not Component c || c.gameObject.activeInHierarchy)).ToArray();

        private static Scene SceneOf(Object o) => o switch { GameObject g => g.scene, Component c => c.gameObject.scene, _ => default };

        /// <summary>A copy of an object that is not a GameObject (an asset), field by field.</summary>
        private static T CopyFields<T>(T original) where T : Object
        {
            var copy = (T)s_memberwiseClone.Invoke(original, null);
            copy.Pointer = NewPointer();
            Live.Add(copy);
            return copy;
        }
    }

    public sealed partial class GameObject
    {
        /// <summary>A prefab asset, in no scene.</summary>
        internal bool asset;
    }

    public partial struct Vector3
    {
        public float sqrMagnitude => x * x + y * y + z * z;

        public static Vector3 ProjectOnPlane(Vector3 vector, Vector3 planeNormal) =>
            vector - planeNormal * (Dot(vector, planeNormal) / planeNormal.sqrMagnitude);
    }

    public partial struct Quaternion
    {
        /// <summary>The turn about the up axis that faces the direction (the stand-in's world has no roll or pitch).</summary>
        public static Quaternion LookRotation(Vector3 forward, Vector3 upwards)
        {
            float half = MathF.Atan2(forward.x, forward.z) / 2f;
            return new() { y = MathF.Sin(half), w = MathF.Cos(half) };
        }

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            var u = new Vector3(q.x, q.y, q.z);
            Vector3 t = 2f * Cross(u, v);
            return v + q.w * t + Cross(u, t);
        }

        private static Vector3 Cross(Vector3 a, Vector3 b) => new(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
    }

    public static partial class Mathf
    {
        public static float Max(params float[] values) => values.Max();
        public static float Sqrt(float f) => MathF.Sqrt(f);
        public static float Ceil(float f) => MathF.Ceiling(f);
        public static int FloorToInt(float f) => (int)MathF.Floor(f);
    }

    public static partial class Screen
    {
        public static int height { get; set; } = 1080;
    }

    public enum ScaleMode { StretchToFill }

    public enum EventType { Repaint, Layout }

    public partial class Event
    {
        /// <summary>The engine loop calls OnGUI to paint.</summary>
        public static Event current { get; } = new() { type = EventType.Repaint };

        public EventType type { get; set; }
    }

    public partial class GUIContent(string text)
    {
        public string text { get; } = text;
    }

    public partial class GUISkin
    {
        public GUIStyle label { get; } = new();
    }

    public partial class GUIStyle
    {
        public GUIStyle() { }

        public GUIStyle(GUIStyle other)
        {
            alignment = other.alignment;
            fontSize = other.fontSize;
            richText = other.richText;
            wordWrap = other.wordWrap;
            font = other.font;
            fontStyle = other.fontStyle;
        }

        public bool wordWrap { get; set; }
        public Font font { get; set; }
        public FontStyle fontStyle { get; set; }

        private float CharWidth => Math.Max(1, fontSize) / 2f;
        private float LineHeight => Math.Max(1, fontSize) * 1.34f;

        public Vector2 CalcSize(GUIContent content) => new(content.text.Length * CharWidth, LineHeight);

        public void CalcMinMaxWidth(GUIContent content, out float minWidth, out float maxWidth)
        {
            minWidth = content.text.Split(' ').Max(w => w.Length) * CharWidth;
            maxWidth = content.text.Length * CharWidth;
        }

        public float CalcHeight(GUIContent content, float width) =>
            MathF.Max(1, MathF.Ceiling(content.text.Length * CharWidth / MathF.Max(CharWidth, width))) * LineHeight;
    }

    public static partial class GUI
    {
        public static GUISkin skin { get; } = new();
        public static int depth { get; set; }
        public static Color color { get; set; } = Color.white;

        /// <summary>The textures drawn in the current frame, with their tints.</summary>
        public static readonly List<(int frame, Rect position, Color tint)> Textures = new();

        public static void DrawTexture(Rect position, Texture2D image, ScaleMode scaleMode, bool alphaBlend, float imageAspect, Color color, float borderWidth, float borderRadius)
        {
            Textures.RemoveAll(t => t.frame != Time.frameCount);
            Textures.Add((Time.frameCount, position, color));
        }
    }

    public enum RuntimeInitializeLoadType { AfterSceneLoad, BeforeSceneLoad, SubsystemRegistration }

    [AttributeUsage(AttributeTargets.Method)]
    public class RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType) : Attribute
    {
        public RuntimeInitializeLoadType loadType { get; } = loadType;
    }
}
