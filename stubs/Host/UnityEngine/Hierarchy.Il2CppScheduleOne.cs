/*
 * Stand-in for the engine members the family under Il2CppScheduleOne calls: searching components
 * up and down the hierarchy, finding children by path, instance ids, generic Instantiate, the
 * rectangle maths of RectTransform, turning one rotation by another and the real-time clock.
 */
using Il2CppInterop.Runtime.InteropTypes;
using Il2CppInterop.Runtime.InteropTypes.Arrays;

namespace UnityEngine
{
    public sealed partial class GameObject
    {
        public GameObject gameObject => this;

        public T GetComponentInChildren<T>(bool includeInactive = false) where T : class => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>() where T : class => GetComponentsInChildren<T>(false);

        public T GetComponentInParent<T>() where T : class
        {
            for (Transform t = transform; t != null; t = t.parent)
                if (t.gameObject.GetComponent<T>() is T found) return found;
            return null;
        }
    }

    public partial class Component
    {
        public T GetComponentInChildren<T>() where T : class => GetComponentInChildren<T>(false);

        public T[] GetComponentsInChildren<T>() where T : class => GetComponentsInChildren<T>(false);

        public T GetComponentInParent<T>() where T : class => gameObject?.GetComponentInParent<T>();
    }

    public partial class Transform
    {
        public int childCount => Children().Count;

        /// <summary>
        /// An index out of range throws the list's ArgumentOutOfRangeException here, whereas Unity
        /// throws its own out-of-bounds exception.
        /// </summary>
        public Transform GetChild(int index) => Children()[index];

        /// <summary>The child by name, or by a path of names such as "Mask/Image".</summary>
        public Transform Find(string path)
        {
            Transform found = this;
            foreach (string name in path.Split('/'))
                if ((found = found.Children().FirstOrDefault(c => c.gameObject.name == name)) == null) return null;
            return found;
        }

        public bool IsChildOf(Transform parent)
        {
            for (Transform t = this; t != null; t = t.parent)
                if (t == parent) return true;
            return false;
        }

        /// <summary>
        /// Only subtracts this transform's position, unlike Unity, which also undoes its rotation
        /// and scale and those of its parents.
        /// </summary>
        public Vector3 InverseTransformPoint(Vector3 position) => position - this.position;
    }

    /// <summary>A RectTransform stands beside its object's Transform and hands hierarchy calls to it.</summary>
    public partial class RectTransform
    {
        public static implicit operator Transform(RectTransform rectTransform) => rectTransform.transform;

        public Transform parent => transform.parent;
        public int childCount => transform.childCount;
        public Vector3 localScale { get => transform.localScale; set => transform.localScale = value; }

        /// <summary>The rectangle around the pivot, as big as sizeDelta.</summary>
        public Rect rect => new(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y);

        public Transform GetChild(int index) => transform.GetChild(index);

        public Vector3 InverseTransformPoint(Vector3 position) => transform.InverseTransformPoint(position);

        /// <summary>Bottom-left, top-left, top-right, bottom-right, around the object's position.</summary>
        public void GetWorldCorners(Il2CppStructArray<Vector3> corners)
        {
            // The corners ignore rotation, scale and parents, and rect ignores anchors. In Unity
            // the world corners follow the full transform, and the rect comes from the anchors as
            // well as sizeDelta.
            Rect r = rect;
            Vector3 at = transform.position;
            corners[0] = at + new Vector3(r.x, r.y, 0);
            corners[1] = at + new Vector3(r.x, r.y + r.height, 0);
            corners[2] = at + new Vector3(r.x + r.width, r.y + r.height, 0);
            corners[3] = at + new Vector3(r.x + r.width, r.y, 0);
        }
    }

    public partial class Object
    {
        public int GetInstanceID() => (int)Pointer;

        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Instantiate((Object)original, parent);

        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object =>
            FindObjectsOfType<T>().Where(o => includeInactive || o is not Component c || c.gameObject.activeInHierarchy).ToArray();
    }

    public partial struct Rect
    {
        public Vector2 center => new(x + width / 2f, y + height / 2f);

        public static Rect MinMaxRect(float xmin, float ymin, float xmax, float ymax) => new(xmin, ymin, xmax - xmin, ymax - ymin);
    }

    public partial struct Vector2
    {
        public static Vector2 zero => new(0, 0);

        public static float Distance(Vector2 a, Vector2 b) => MathF.Sqrt((a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y));

        public static Vector2 operator -(Vector2 a, Vector2 b) => new(a.x - b.x, a.y - b.y);
    }

    public partial struct Vector4(float x, float y, float z, float w)
    {
        public float x = x, y = y, z = z, w = w;
    }

    public partial struct Quaternion
    {
        public static Quaternion operator *(Quaternion a, Quaternion b) => new()
        {
            w = a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z,
            x = a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            y = a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
            z = a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w
        };

        /// <summary>Equal when they turn the same way, within rounding.</summary>
        public static bool operator ==(Quaternion a, Quaternion b) => MathF.Abs(a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w) > 0.999999f;
        public static bool operator !=(Quaternion a, Quaternion b) => !(a == b);
        public override bool Equals(object obj) => obj is Quaternion q && q == this;
        public override int GetHashCode() => HashCode.Combine(x, y, z, w);
    }

    public static partial class Mathf
    {
        public const float Deg2Rad = MathF.PI / 180f;

        public static float Min(float a, float b) => Math.Min(a, b);
        public static float Abs(float f) => Math.Abs(f);
        public static float Clamp01(float value) => Math.Clamp(value, 0f, 1f);
    }

    public static partial class Time
    {
        private static readonly System.Diagnostics.Stopwatch s_sinceStartup = System.Diagnostics.Stopwatch.StartNew();

        public static float realtimeSinceStartup => (float)s_sinceStartup.Elapsed.TotalSeconds;
    }

    public partial class Sprite
    {
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f);
    }

    public partial class Texture2D
    {
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
    }

    public partial class Canvas
    {
        /// <summary>Would redraw every canvas now; the stand-in draws nothing.</summary>
        public static void ForceUpdateCanvases() { }
    }

    public partial class Font : Object { }

    public static partial class Resources
    {
        /// <summary>One of the engine's built-in resources, by its file name.</summary>
        public static T GetBuiltinResource<T>(string path) where T : Object, new() => new() { name = path };
    }

    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

    public enum HorizontalWrapMode { Wrap, Overflow }

    public enum VerticalWrapMode { Truncate, Overflow }

    public partial class RectOffset(int left, int right, int top, int bottom)
    {
        public int left = left, right = right, top = top, bottom = bottom;
    }
}

namespace Il2CppInterop.Runtime.InteropTypes.Arrays
{
    public partial class Il2CppStructArray<T>
    {
        public Il2CppStructArray(long size) : this(new T[size]) { }
    }
}

namespace Il2CppInterop.Runtime.InteropTypes
{
    public partial class Il2CppObjectBase
    {
        /// <summary>The object as the type, or null when it is none.</summary>
        public T TryCast<T>() where T : Il2CppObjectBase => this as T;
    }
}
