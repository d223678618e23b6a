using BepinControl;

namespace PriroTia.UI
{
    /// <summary>The on-screen overlay: the status-effect UI's messages, and what the phone app lists.</summary>
    public static class Overlay
    {
        /// <summary>A running timed effect: its display name, whether it is paused, its seconds left.</summary>
        public struct ActiveEffect
        {
            public string Label;
            public bool Paused;
            public float Remaining;
        }

        /// <summary>Messages reach the screen only while the overlay is on.</summary>
        public static bool Visible { get; set; } = true;

        /// <summary>
        /// Shows the text on the status-effect UI for <see cref="ModSettings.MessageSeconds"/>;
        /// a forced message shows even while effect messages are off.
        /// </summary>
        public static void Show(string text, bool force)
        {
            if (!Visible || !(force || ModSettings.ShowMessages)) return;
            StatusEffectSystem.Instance.AddEffect(text, ModSettings.MessageSeconds);
        }
    }
}
