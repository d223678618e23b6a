/*
 * Stand-in for the HeroController game's part of the global CameraController: the pass after the
 * frame's updates, which the zoom patch follows.
 */
using System.Runtime.CompilerServices;

public partial class CameraController
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void LateUpdate() { }
}
