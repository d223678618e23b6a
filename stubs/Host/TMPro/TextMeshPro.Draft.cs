/* Stand-in for TextMeshPro's world-space text: SetText keeps the text. */
namespace TMPro
{
    public partial class TextMeshPro : UnityEngine.MonoBehaviour
    {
        public string text;

        public void SetText(string sourceText, bool syncTextInputBox = true) => text = sourceText;
    }
}
