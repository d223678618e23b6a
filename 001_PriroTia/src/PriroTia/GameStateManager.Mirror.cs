using Mirror;
using UnityEngine;

namespace PriroTia
{
	public partial class GameStateManager
	{
		/// <summary>A line of the Mirror family's effects in the mod's log.</summary>
		public static void LogPriroTia(string message) => PriroTiaMod.mls.LogInfo(message);

		/// <summary>Casino table codes need a running casino day.</summary>
		public static bool RequiresActiveCasinoPlay(string code) => code?.StartsWith("casino_", StringComparison.Ordinal) ?? false;

		/// <summary>Ready, and the day's timer has time left.</summary>
		public bool IsStrictCasinoGamblingReady()
		{
			GameManager gm = Extensions.NetworkSingleton<GameManager>.Instance;
			GameSettings gs = Resources.Load<GameSettings>("GameSettings");
			return IsReady() && gm != null && gs != null && GwyfDayTimerRules.GetRemainingSeconds(gs, gm) > 0f;
		}

		/// <summary>The game state and network role, for the spawn log.</summary>
		public string FormatPriroTiaSpawnSnapshot() =>
			$"state={GetGameState()} server={NetworkServer.active} client={Mirror.NetworkClient.isConnected}";
	}
}
