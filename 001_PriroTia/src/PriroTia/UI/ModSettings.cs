namespace PriroTia.UI
{
    /// <summary>The display settings the phone app toggles.</summary>
    public static class ModSettings
    {
        /// <summary>The message times the phone app cycles through, in seconds.</summary>
        private static readonly float[] MESSAGE_SECONDS = { 3f, 5f, 10f };

        /// <summary>Effect banners are shown on the status-effect UI.</summary>
        public static bool ShowMessages { get; set; } = true;

        public static bool ShowIndicator { get; set; } = true;

        /// <summary>How long an effect banner stays.</summary>
        public static float MessageSeconds { get; set; } = 5f;

        /// <summary>Moves to the next longer message time, after the longest back to the shortest.</summary>
        public static void CycleMessageSeconds()
        {
            foreach (float seconds in MESSAGE_SECONDS)
            {
                if (seconds > MessageSeconds)
                {
                    MessageSeconds = seconds;
                    return;
                }
            }
            MessageSeconds = MESSAGE_SECONDS[0];
        }
    }
}
