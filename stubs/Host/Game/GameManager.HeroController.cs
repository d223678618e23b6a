/*
 * Stand-in for the HeroController game's GameManager (global; other games' members go in their own
 * parts): entering the hero into a scene, counted.
 */
using System.Runtime.CompilerServices;

public partial class GameManager : UnityEngine.MonoBehaviour
{
    public int heroEntries;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void EnterHero() => heroEntries++;
}
