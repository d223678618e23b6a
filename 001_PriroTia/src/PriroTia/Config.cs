using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using RedLoader;

namespace PriroTia
{
    /// <summary>
    /// Holds the mod's settings category.
    /// </summary>
    public static class Config
    {
        public static ConfigCategory Category { get; private set; }

        /// <summary>
        /// Must run before any setting is read. It creates the "Main" category stored in Main.cfg.
        /// </summary>
        public static void Init()
        {
            Category = ConfigSystem.CreateFileCategory("Main", "Main", "Main.cfg");
        }

        /// <summary>
        /// Called when the settings UI is closed
        /// </summary>
        public static void OnSettingsUiClosed()
        {
        }
    }
}
