/*
 * Stand-in for the network code Mirror's weaver generates into the game's assembly: InitReadWriters
 * sets the game's own message writers and readers when the network starts (the stand-in game's
 * messages need none).
 */
using System.Runtime.CompilerServices;

namespace Mirror
{
    public static partial class GeneratedNetworkCode
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void InitReadWriters() { }
    }
}
