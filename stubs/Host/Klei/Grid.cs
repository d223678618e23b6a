/*
 * Stand-in for the colony game's world grid and its simulation (global namespace): cells in rows
 * of WidthInCells, each holding an element, a mass and a temperature, and objects by layer; the
 * elements by name and id; the messages that change cells (applied at once); dropped chunks of
 * an element; the cursor over the grid.
 */
using UnityEngine;

public enum SimHashes { Vacuum, Oxygen, ChlorineGas, Helium, Hydrogen, Methane, CarbonDioxide, Water, Magma, CrudeOil, Rock, Copper, Iron, Sand }

public partial class Element
{
    public enum State { Gas, Liquid, Solid }

    public partial struct DefaultValues
    {
        public float mass, temperature;
    }

    public SimHashes id;
    public string name;
    public State state;
    public Tag tag;
    public DefaultValues defaultValues;

    public bool IsLiquid => state == State.Liquid;
    public bool IsSolid => state == State.Solid;
}

public static partial class ElementLoader
{
    public static readonly List<Element> elements = new();

    public static Element FindElementByName(string name) => elements.FirstOrDefault(e => e.name == name);

    public static Element FindElementByHash(SimHashes id) => elements.FirstOrDefault(e => e.id == id);
}

public static partial class Grid
{
    public enum SceneLayer { Ore }

    public static int WidthInCells, HeightInCells;
    public static int CellCount => WidthInCells * HeightInCells;

    public static Element[] Element = [];
    public static float[] Mass = [], Temperature = [];
    /// <summary>The object in each cell, by layer (1: buildings).</summary>
    public static GameObject[,] Objects = new GameObject[0, 2];

    /// <summary>A new grid, every cell filled with the element.</summary>
    public static void Reset(int width, int height, Element fill)
    {
        WidthInCells = width;
        HeightInCells = height;
        Element = Enumerable.Repeat(fill, CellCount).ToArray();
        Mass = Enumerable.Repeat(fill.defaultValues.mass, CellCount).ToArray();
        Temperature = Enumerable.Repeat(fill.defaultValues.temperature, CellCount).ToArray();
        Objects = new GameObject[CellCount, 2];
    }

    public static bool IsLiquid(int cell) => Element[cell].IsLiquid;

    public static Vector3 CellToPos(int cell) => new(cell % WidthInCells, cell / WidthInCells, 0);

    public static int PosToCell(Vector3 pos)
    {
        int x = (int)MathF.Floor(pos.x), y = (int)MathF.Floor(pos.y);
        return x < 0 || y < 0 || x >= WidthInCells || y >= HeightInCells ? -1 : y * WidthInCells + x;
    }
}

/// <summary>Where the player's cursor points, in world units.</summary>
public static partial class GameCursor
{
    public static Vector3 position;
}

public partial class Sim { }

public partial class CellElementEvent(string id, string description, bool isSpawn, bool showInLog)
{
    public string id = id;
}

public partial class CellModifyMassEvent(string id, string description, bool showInLog)
{
    public string id = id;
}

public static partial class SimMessages
{
    public static void ReplaceAndDisplaceElement(int cell, SimHashes element, CellElementEvent ev, float mass, float temperature, byte diseaseIdx, int diseaseCount, int callbackIdx)
    {
        Grid.Element[cell] = ElementLoader.FindElementByHash(element);
        Grid.Mass[cell] = mass;
        Grid.Temperature[cell] = temperature;
    }

    public static void ModifyMass(int cell, float mass, byte diseaseIdx, int diseaseCount, CellModifyMassEvent ev, float temperature, SimHashes element)
    {
        Grid.Element[cell] = ElementLoader.FindElementByHash(element);
        Grid.Mass[cell] += mass;
        Grid.Temperature[cell] = temperature;
    }
}

/// <summary>A dropped chunk of an element; its mass and temperature are on its PrimaryElement.</summary>
public partial class SubstanceChunk : KMonoBehaviour { }

public partial class PrimaryElement : KMonoBehaviour
{
    public SimHashes ElementID;
    public float Mass { get; set; }
    public float Temperature { get; set; }
}
