/*
 * Global flag; the PunchStart prefix blocks punching while it is set.
 */
namespace PriroTia;

internal static class CombatFlags
{
    public static bool NoPunchActive { get; set; }
}
