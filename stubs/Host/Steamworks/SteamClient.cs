/* Stand-in for the Steam platform library (Steamworks): the signed-in user's Steam id, as the client reports it. */
namespace Steamworks;

public partial struct SteamId
{
    public ulong Value;

    public static implicit operator ulong(SteamId id) => id.Value;
    public static implicit operator SteamId(ulong value) => new() { Value = value };
}

public static partial class SteamClient
{
    public static SteamId SteamId { get; set; }
}
