using ConnectorLib.JSON;

namespace PriroTia.Delegates.Metadata;

/// <summary>Values about the game that the app shows beside its effects.</summary>
public static class MetadataDelegates
{
    /// <summary>The name of party slot 1 to 4 (member index slot - 1), or null when it is empty.</summary>
    public static DataResponse CharacterName(int slot)
    {
        string name = null;
        try { name = Last.Management.UserDataManager.Instance()?.GetMemberData(slot - 1)?.Name; }
        catch { }
        return new DataResponse($"charactername{slot}", name);
    }
}
