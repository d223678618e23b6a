/*
 * Binds the HUD and debug settings lazily: each property creates its config entry on first read,
 * under the section, key and default shown, and keeps it in its backing field so later reads
 * return the same entry.
 */
using BepInEx.Configuration;

namespace PriroTia
{
	public partial class PriroTiaMod
	{
		/// <summary>
		/// Each field stays null until its property is read, so code should read these settings
		/// through the properties, not the fields.
		/// </summary>
		private ConfigEntry<bool> m_showEffectHud;
		private ConfigEntry<float> m_effectToastSeconds;
		private ConfigEntry<float> m_effectHudScale;
		private ConfigEntry<float> m_timedHudTopOffsetPx;
		private ConfigEntry<float> m_timedHudTicketStripLeftPx;
		private ConfigEntry<float> m_toastBottomMarginPx;
		private ConfigEntry<bool> m_logClientHostCcRelay;

		public ConfigEntry<bool> ConfigShowEffectHud => m_showEffectHud ??= Config.Bind("HUD", "ShowEffectHud", true, "Show running effects and toasts on screen.");
		public ConfigEntry<float> ConfigEffectToastSeconds => m_effectToastSeconds ??= Config.Bind("HUD", "EffectToastSeconds", 4f, "Seconds a toast stays.");
		public ConfigEntry<float> ConfigEffectHudScale => m_effectHudScale ??= Config.Bind("HUD", "EffectHudScale", 1f, "Size of the HUD.");
		/// <summary>
		/// The three pixel settings are measured against a screen 1080 pixels high, as their
		/// descriptions say.
		/// </summary>
		public ConfigEntry<float> ConfigTimedHudTopOffsetPx => m_timedHudTopOffsetPx ??= Config.Bind("HUD", "TimedHudTopOffsetPx", 120f, "Pixels from the top to the countdowns (on a 1080 high screen).");
		public ConfigEntry<float> ConfigTimedHudTicketStripLeftPx => m_timedHudTicketStripLeftPx ??= Config.Bind("HUD", "TimedHudTicketStripLeftPx", 20f, "Pixels from the left to the countdowns (on a 1080 high screen).");
		public ConfigEntry<float> ConfigToastBottomMarginPx => m_toastBottomMarginPx ??= Config.Bind("HUD", "ToastBottomMarginPx", 120f, "Pixels from the bottom to the toasts (on a 1080 high screen).");
		public ConfigEntry<bool> ConfigLogClientHostCcRelay => m_logClientHostCcRelay ??= Config.Bind("Debug", "LogClientHostCcRelay", false, "Log the requests a client relays to the host.");
	}
}
