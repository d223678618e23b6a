/* Stand-in for BepInEx's namespace of interpolated log-string handlers, which the room-drafting family's files import without using a member of it. */
namespace BepInEx.Core.Logging.Interpolation
{
    public partial class BepInExLogInterpolatedStringHandler
    {
    }
}
