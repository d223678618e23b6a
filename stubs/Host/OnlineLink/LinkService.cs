/*
 * Stand-in for the online service that links a player to a Crowd Control account: whether it can
 * be reached, the claim code it hands out for each player, and which codes an account claimed.
 */
namespace OnlineLink;

public static partial class LinkService
{
    public static bool Reachable { get; set; } = true;

    private static readonly Dictionary<string, (string applicationId, long player)> s_codes = new();
    private static readonly HashSet<string> s_claimed = new();

    public static string NewClaimCode(string applicationId, long player)
    {
        lock (s_codes)
        {
            string code = Random.Shared.Next(100000, 1000000).ToString();
            s_codes[code] = (applicationId, player);
            return code;
        }
    }

    /// <summary>An account claims the code; false when the service never handed it out.</summary>
    public static bool Claim(string code)
    {
        lock (s_codes) return s_codes.ContainsKey(code) && s_claimed.Add(code);
    }

    public static bool IsClaimed(string code)
    {
        lock (s_codes) return s_claimed.Contains(code);
    }
}
