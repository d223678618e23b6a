/* Stand-in for the engine's UI parts that the phone app and the status-effect UI build: plain state only; a button's listeners run when it is clicked. */
using TMPro;

namespace UnityEngine.UI
{
    public partial class Graphic
    {
        public RectTransform rectTransform => GetComponent<RectTransform>();

        /// <summary>Would redraw the graphic; the stand-in draws nothing.</summary>
        public void SetAllDirty() { }
    }

    public partial class Text
    {
        public Font font;
        public int fontSize;
        public FontStyle fontStyle;
        public Color color;
        public TextAnchor alignment;
        public bool raycastTarget;
        public HorizontalWrapMode horizontalOverflow;
        public VerticalWrapMode verticalOverflow;
    }

    public partial class Image
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public enum FillMethod { Horizontal, Vertical, Radial90, Radial180, Radial360 }
        public enum Origin360 { Bottom, Right, Top, Left }

        public Sprite sprite;
        public bool preserveAspect;
        public Type type;
        public FillMethod fillMethod;
        public int fillOrigin;
        public bool fillClockwise;
        public float fillAmount = 1f;
    }

    public partial class Button : MonoBehaviour
    {
        public Graphic targetGraphic;
        public Events.UnityEvent onClick = new();
    }

    public partial class Mask : MonoBehaviour
    {
        public RectTransform rectTransform => GetComponent<RectTransform>();
    }

    public partial class RectMask2D : MonoBehaviour
    {
        public RectTransform rectTransform => GetComponent<RectTransform>();
    }

    public partial class Outline : MonoBehaviour
    {
        public Color effectColor;
        public Vector2 effectDistance;
        public bool useGraphicAlpha;
    }

    public partial class VerticalLayoutGroup : MonoBehaviour
    {
        public float spacing;
        public TextAnchor childAlignment;
        public bool childControlHeight, childControlWidth, childForceExpandHeight, childForceExpandWidth;
        public RectOffset padding;
    }

    public static partial class LayoutRebuilder
    {
        /// <summary>Would lay the children out again now; the stand-in lays out nothing.</summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
    }
}

namespace UnityEngine.Events
{
    public partial class UnityEvent
    {
        private readonly List<Action> m_listeners = new();

        public void AddListener(Action call) => m_listeners.Add(call);

        public void Invoke()
        {
            foreach (Action call in m_listeners.ToArray()) call();
        }
    }
}

namespace TMPro
{
    public partial class TMP_FontAsset : UnityEngine.Object { }

    public partial class TextMeshProUGUI
    {
        public TMP_FontAsset font;
        public UnityEngine.Vector4 margin;
        public bool enableVertexGradient;
    }
}
