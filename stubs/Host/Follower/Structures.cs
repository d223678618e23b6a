/*
 * Stand-in for the FollowerBrain game's buildings: structure brains and their data (type,
 * collapsed, what a build site builds), beds, build sites, the structure placed in the world, the
 * structure manager with its list, collapsible types and weed growth, and the table of build
 * durations.
 */
using UnityEngine;

public partial class StructuresData
{
    /// <summary>Minutes each type takes to build.</summary>
    public static readonly Dictionary<StructureBrain.TYPES, float> BuildDurations = new();

    public StructureBrain.TYPES Type;
    public StructureBrain.TYPES ToBuildType;
    public FollowerLocation Location;
    public bool IsCollapsed;

    public static float BuildDurationGameMinutes(StructureBrain.TYPES type) => BuildDurations.GetValueOrDefault(type);
}

public partial class StructureBrain
{
    public enum TYPES
    {
        NONE, POOP, POOP_ROTTEN_STACK, DOO_DOO_STACK, SHRINE_POOP_STACK, SHRINE_2_POOP_STACK,
        BED, BED_2, BED_3, BED_CULT, BUILD_SITE, FARM_PLOT, SHRINE, GRAVE,
    }

    public StructuresData Data = new();

    public void Collapse() => Data.IsCollapsed = true;
    public void Repaired() => Data.IsCollapsed = false;
}

public partial class Structures_Bed : StructureBrain
{
    public bool Rebuilt;

    public void Rebuild() => Rebuilt = true;
}

public partial class Structures_BuildSite : StructureBrain
{
    public float BuildProgress;
}

public partial class Structures_BuildSiteProject : StructureBrain
{
    public float BuildProgress;
}

public partial class Structure : MonoBehaviour
{
    public StructureBrain Brain;
}

public static partial class StructureManager
{
    public static readonly List<StructureBrain> Structures = new();
    public static readonly HashSet<StructureBrain.TYPES> CollapsibleTypes = new();
    /// <summary>How often the weeds of each location have grown.</summary>
    public static readonly Dictionary<FollowerLocation, int> WeedUpdates = new();

    public static List<StructureBrain> StructuresAtLocation(FollowerLocation location) => Structures.Where(s => s.Data.Location == location).ToList();
    public static List<T> GetAllStructuresOfType<T>() where T : StructureBrain => Structures.OfType<T>().ToList();
    public static bool IsCollapsible(StructureBrain.TYPES type) => CollapsibleTypes.Contains(type);
    public static void RemoveStructure(StructureBrain brain) => Structures.Remove(brain);
    public static void UpdateWeeds(FollowerLocation location) => WeedUpdates[location] = WeedUpdates.GetValueOrDefault(location) + 1;
}
