/*
 * Stand-in for the settings menu of the `Last.*` game: a page's rows (commands), each with its
 * data, view, option names, selected index and click handlers, and the menu's title. Plain state:
 * what a row is told to show is held on its view so that it can be read back. The game's own
 * handling of its rows (loading saved values, option names, stepping, pop-ups) is not modelled:
 * those methods, which the mod hooks, leave a game row as it is.
 */
using Il2CppInterop.Runtime.InteropTypes;
using Last.UI.KeyInput;
using UnityEngine;
using UnityEngine.UI;

namespace Last.UI.KeyInput
{
    /// <summary>What a settings row is for; the booster rows lie from CHATRESETENEMYSTATUS to WILDCARDPOINTS_1.</summary>
    public enum ConfigCommandType { RESETMENUITEM = 1, CHATRESETENEMYSTATUS, WILDCARDPOINTS_1 }

    public partial class ConfigCommandsData : Il2CppObjectBase
    {
        public ConfigCommandType configCommandType;
    }

    public partial class ConfigCommandView : MonoBehaviour
    {
        public Text nameText;
        public Text arrowCommandText;
        public GameObject arrowSelectTypeRoot;
        public GameObject sliderTypeRoot;
        public GameObject dropDownRoot;

        public void SetNameText(string text) => nameText.text = text;
    }

    /// <summary>Handles a click on one part of a row, which it knows by the row's index in the page.</summary>
    public partial class CommandClickController : MonoBehaviour
    {
        public int contentIndex;

        public void SetContentIndex(int index) => contentIndex = index;
    }

    public partial class ConfigCommandController : MonoBehaviour
    {
        public ConfigCommandsData commandsData;
        public ConfigCommandView view;
        public CommandClickController commandClickController;
        public CommandClickController leftArrowClickController;
        public CommandClickController rightArrowClickController;
        public CommandClickController dropDownClickController;
        public Il2CppSystem.Collections.Generic.List<string> nameList;
        public int targetIndex;
        public bool isFocused;

        public void SetNameText(string text) => view.SetNameText(text);
        public void SetEnableArrowSelectType(bool enable) => view.arrowSelectTypeRoot.SetActive(enable);
        public void SetEnableSliderType(bool enable) => view.sliderTypeRoot.SetActive(enable);
        public void SetEnbaleDropDownRoot(bool enable) => view.dropDownRoot.SetActive(enable);
        public void ClearNameList() => nameList?.Clear();
        public void SetTargetIndex(int index) => targetIndex = index;
        public void SetChangeArrowCommandText(int index) => view.arrowCommandText.text = nameList[index];
        public void SetFocus(bool isFocus) => isFocused = isFocus;
    }

    /// <summary>A settings page: its rows in the order the game walks them.</summary>
    public partial class ConfigActualDetailsControllerBase : MonoBehaviour
    {
        public Il2CppSystem.Collections.Generic.List<ConfigCommandController> commandList = new();
        /// <summary>The text under the rows, and the game's description of each kind of row.</summary>
        public string descriptionText;
        public readonly Dictionary<ConfigCommandType, string> descriptions = new();
        public readonly HashSet<ConfigCommandController> notUsableCommands = new();
        public readonly HashSet<ConfigCommandController> notSelectableCommands = new();

        /// <summary>The rows under the page, in sibling order, become its command list.</summary>
        public void InitializeCommandList()
        {
            commandList.Clear();
            foreach (Transform child in transform.Children())
                if (child.GetComponent<ConfigCommandController>() is { } command) commandList.Add(command);
        }

        public void InitializeKeyboardConfigValues() { }
        public void InitializeGamepadConfigValues() { }

        /// <summary>Each row's click handlers learn the row's index in the list.</summary>
        public void SettingClicks()
        {
            for (int i = 0; i < commandList.Count; i++)
            {
                ConfigCommandController command = commandList[i];
                command.commandClickController?.SetContentIndex(i);
                command.leftArrowClickController?.SetContentIndex(i);
                command.rightArrowClickController?.SetContentIndex(i);
                command.dropDownClickController?.SetContentIndex(i);
            }
        }

        public void SetCommandNameList(ConfigCommandController controller) { }
        public void SetCommandUseType(ConfigCommandController controller) { }
        public void SwitchArrowSelectTypeProcess(ConfigCommandController controller, Il2CppSystem.Input.Key key) { }
        public void SwitchPopupAfterProcess(ConfigCommandType type) { }

        public void SetDescriptionText(string text) => descriptionText = text;
        public string SetDescriptionText(ConfigCommandType type, int index) => descriptionText = SwitchDescriptionText(type);
        public string SwitchDescriptionText(ConfigCommandType type) => descriptions.GetValueOrDefault(type);

        public bool IsNotUsableCommand(ConfigCommandController command) => notUsableCommands.Contains(command);
        public bool IsNotSelectableCommand(ConfigCommandController command) => notSelectableCommands.Contains(command);
    }

    public partial class ConfigView : MonoBehaviour
    {
        public Text cheatSettingTitleText;
    }

    public partial class ConfigController : MonoBehaviour
    {
        public ConfigActualDetailsControllerBase cheatSettingsController;
        public ConfigView view;

        /// <summary>Opens the booster page.</summary>
        public void InitializeGameBoosterSetting() => cheatSettingsController?.gameObject.SetActive(true);
    }
}

namespace StandIn
{
    public static partial class World
    {
        /// <summary>
        /// The settings screen, closed: the settings page ("SettingsPage") holding the booster
        /// selector row, and the booster page holding two booster rows, neither yet built into its
        /// command list; the booster page's title reads "Boost".
        /// </summary>
        private static void LoadLastConfig()
        {
            ConfigActualDetailsControllerBase Page(string name, params (ConfigCommandType type, string name)[] rows)
            {
                var page = new GameObject(name).AddComponent<ConfigActualDetailsControllerBase>();
                page.gameObject.SetActive(false);
                foreach (var (type, label) in rows)
                {
                    var row = new GameObject(label);
                    row.transform.parent = page.transform;
                    GameObject Part(string part) { var child = new GameObject(part); child.transform.parent = row.transform; return child; }
                    var view = row.AddComponent<ConfigCommandView>();
                    (view.nameText, view.arrowCommandText) = (Part("Name").AddComponent<Text>(), Part("Arrow").AddComponent<Text>());
                    (view.arrowSelectTypeRoot, view.sliderTypeRoot, view.dropDownRoot) = (Part("ArrowRoot"), Part("SliderRoot"), Part("DropDownRoot"));
                    var command = row.AddComponent<ConfigCommandController>();
                    (command.view, command.commandsData, command.nameList) = (view, new ConfigCommandsData { configCommandType = type }, new());
                    command.commandClickController = Part("Click").AddComponent<CommandClickController>();
                    command.SetNameText(label);
                }
                return page;
            }
            Page("SettingsPage", (ConfigCommandType.RESETMENUITEM, "Boost"));
            var booster = Page("BoosterPage", (ConfigCommandType.CHATRESETENEMYSTATUS, "Reset Enemies"), (ConfigCommandType.WILDCARDPOINTS_1, "Points"));
            var controller = new GameObject("Config").AddComponent<ConfigController>();
            controller.cheatSettingsController = booster;
            controller.view = controller.gameObject.AddComponent<ConfigView>();
            controller.view.cheatSettingTitleText = new GameObject("Title").AddComponent<Text>();
            controller.view.cheatSettingTitleText.text = "Boost";
        }
    }
}
