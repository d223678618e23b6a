/* Stand-in for the engine's UI types the effect panel builds: plain state only. */
namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    public partial class Canvas : Behaviour
    {
        public RenderMode renderMode;
        public int sortingOrder;
    }

    public partial class RectTransform : Component
    {
        public Vector2 anchorMin, anchorMax, pivot, anchoredPosition, sizeDelta, offsetMin, offsetMax;
    }
}

namespace UnityEngine.UI
{
    public partial class LayoutElement : MonoBehaviour
    {
        public float preferredWidth, preferredHeight, minWidth, minHeight, flexibleWidth, flexibleHeight;
    }

    public partial class CanvasScaler : MonoBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize }
        public ScaleMode uiScaleMode;
        public Vector2 referenceResolution;
        public float matchWidthOrHeight;
    }

    public partial class GraphicRaycaster : MonoBehaviour { }

    public partial class ContentSizeFitter : MonoBehaviour
    {
        public enum FitMode { Unconstrained, MinSize, PreferredSize }
        public FitMode horizontalFit, verticalFit;
    }

    public partial class Image : Graphic
    {
        public Color color;
        public bool raycastTarget;
    }
}
