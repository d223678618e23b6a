/* Stand-in for the phone of the game under Il2CppScheduleOne: its home screen, its apps canvas and the product manager app. */
using UnityEngine;
using UnityEngine.UI;

namespace Il2CppScheduleOne.UI
{
    public partial class AppsCanvas : MonoBehaviour { }
}

namespace Il2CppScheduleOne.UI.Phone
{
    public partial class HomeScreen : MonoBehaviour
    {
        public Text timeText;

        private void Start() { }
    }
}

namespace Il2CppScheduleOne.UI.Phone.ProductManagerApp
{
    public partial class ProductManagerApp : MonoBehaviour
    {
        public string AppName;
        public string IconLabel;
        public bool AvailableInTutorial;
        public Sprite AppIcon;
        public bool isOpen;
        public RectTransform appContainer;
        public Button appIconButton;
    }
}
