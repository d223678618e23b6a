/*
 * Stand-in for a loaded game: puts each game's objects into a plain playable state (a scene
 * loaded, a local player alive, not paused). The host program calls Load once before the plugin
 * starts; each family of game stand-ins adds its part to the Loading event.
 */
namespace StandIn;

public static partial class World
{
    public static void Load()
    {
        foreach (UnityEngine.Object obj in UnityEngine.Object.Live) obj.destroyed = true;
        UnityEngine.Object.Live.Clear();
        UnityEngine.Time.timeScale = 1f;
        LoadLast();
        LoadControl();
        LoadMimic();
        LoadKlei();
        LoadNewMovement();
        LoadDraft();
        LoadSlots();
        LoadFollower();
        LoadEgg();
        LoadBus();
        LoadIl2CppScheduleOne();
        LoadHeroController();
        LoadClimbing();
        LoadMirror();
    }
}
