/*
 * Stand-in for the survival-horror game's player, HUD, console and camera types that PriroTia.Main
 * captures through its Update and Awake prefixes (namespaces TheForest.*, Sons.* and global).
 * Plain state; each has the method the prefix hooks.
 */
using UnityEngine;

namespace TheForest
{
    public partial class DebugConsole : MonoBehaviour
    {
        private void Awake() { }
        private void OnSceneLoaded() { }
    }
}

namespace TheForest.Items.Core
{
    public partial class PlayerStats : MonoBehaviour
    {
        public float Health = 100f, Stamina = 100f, Fullness = 100f;

        private void Update() { }
    }
}

namespace TheForest.Items.Inventory
{
    public partial class PlayerInventory : MonoBehaviour
    {
        public enum PlayerViews { Loading, WorldMap, Inventory, HandsPlayback, Pause, Death }

        public PlayerViews CurrentView = PlayerViews.HandsPlayback;

        private void Update() { }
    }
}

namespace TheForest.Utils
{
    public partial class HudGui : MonoBehaviour
    {
        private void Update() { }
    }
}

namespace Sons.FieldOfView
{
    public partial class FovManager : MonoBehaviour
    {
        private void Update() { }
    }
}

namespace Sons.Gui
{
    public static partial class PauseMenu
    {
        public static bool IsActive { get; set; }
    }
}

public partial class camFollowHead : MonoBehaviour
{
    private void Update() { }
}

public partial class FirstPersonCharacter : MonoBehaviour
{
    public bool _isAnimControllerSwimming;

    private void Update() { }
}
