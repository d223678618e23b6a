/* Stand-in for UnityEngine.UI's Text: the string it shows. */
namespace UnityEngine.UI;

public partial class Text : Graphic
{
    public string text { get; set; }
}
