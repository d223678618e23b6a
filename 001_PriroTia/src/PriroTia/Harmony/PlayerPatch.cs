namespace PriroTia.Harmony;

using Il2CppScheduleOne.PlayerScripts;

/// <summary>The local player that the effects of the game under Il2CppScheduleOne act on.</summary>
public static class PlayerPatch
{
    public static class PlayerReference
    {
        /// <summary>The local player, as the game holds it; null before one is in the world.</summary>
        public static Player Instance => Player.Local;
    }
}
