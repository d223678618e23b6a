/* Stand-in for TextMeshPro's UI text: holds the text and its look as set. */
namespace TMPro
{
    public enum TextAlignmentOptions { Left, Center, Right }
    public enum TextOverflowModes { Overflow, Ellipsis, Truncate }

    public partial class TextMeshProUGUI : UnityEngine.MonoBehaviour
    {
        public string text;
        public float fontSize;
        public UnityEngine.Color color;
        public TextAlignmentOptions alignment;
        public TextOverflowModes overflowMode;
        public bool enableWordWrapping, raycastTarget;
        public float preferredWidth => (text?.Length ?? 0) * fontSize * 0.5f;
    }
}
