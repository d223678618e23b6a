/* Stand-in for the colony game's part of the global Game behaviour: its per-frame LateUpdate and its quit. */
public partial class Game
{
    private void LateUpdate() { }

    private void OnApplicationQuit() { }
}
