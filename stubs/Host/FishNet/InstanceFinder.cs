/* Stand-in for FishNet's InstanceFinder (IL2CPP view): whether this game is the server. */
namespace Il2CppFishNet;

public static partial class InstanceFinder
{
    public static bool IsServer { get; set; } = true;
}
