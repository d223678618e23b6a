using System.Collections.Generic;
using System.Linq;
using PriroTia.Harmony;

namespace PriroTia;

/// <summary>
/// The other players of the session that the app was told about: each joined player's effects are
/// added once, and removed when the player leaves or turns out to be gone.
/// </summary>
public partial class PriroTiaMod
{
    private readonly Dictionary<string, (ulong steamID, string name)> m_trackedPlayers = new();

    /// <summary>The local player's Steam id, as the platform reports it.</summary>
    public ulong LocalSteamID => Steamworks.SteamClient.SteamId;

    public bool HasCreatedEffectsForPlayer(string voiceUID) => m_trackedPlayers.ContainsKey(voiceUID);

    public bool IsLocalPlayer(ulong steamID) => steamID != 0 && steamID == LocalSteamID;

    public void AddPlayerToTracking(string voiceUID, ulong steamID, string playerName) => m_trackedPlayers[voiceUID] = (steamID, playerName);

    public void RemovePlayerFromTracking(string voiceUID, ulong steamID) => m_trackedPlayers.Remove(voiceUID);

    public string GetVoiceUIDFromSteamID(ulong steamID) =>
        m_trackedPlayers.FirstOrDefault(p => p.Value.steamID == steamID).Key ?? "Unknown";

    public Dictionary<string, string> GetTrackedPlayerNamesSnapshot() => m_trackedPlayers.ToDictionary(p => p.Key, p => p.Value.name);

    /// <summary>A tracked player who no longer resolves: the app removes their effects. True when one was dropped.</summary>
    public bool RemoveStaleTrackedPlayerEffects(string voiceUID)
    {
        if (!m_trackedPlayers.Remove(voiceUID, out var player)) return false;
        PlayerEventHelpers.SendPlayerLeaveEvent(voiceUID, player.name);
        return true;
    }
}
