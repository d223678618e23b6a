/*
 * Stand-in for a loaded colony of the KMod/Klei game: three colonists at a printing pod, a grid
 * of open oxygen cells on a rock floor with a pool of water, the cursor over the open cells,
 * the elements, prefabs by tag (a colonist, a crate, a critter, a chunk of each ore),
 * batteries, a toilet, beds, a spill and the research queue.
 */
using Klei.AI;
using UnityEngine;

namespace StandIn;

public static partial class World
{
    public const int KLEI_WIDTH = 20, KLEI_HEIGHT = 12;

    private static Element NewElement(SimHashes id, string name, Element.State state, float mass, float temperature)
    {
        var element = new Element { id = id, name = name, state = state, tag = new Tag(id.ToString()), defaultValues = { mass = mass, temperature = temperature } };
        ElementLoader.elements.Add(element);
        return element;
    }

    private static GameObject NewPrefab(Tag tag)
    {
        var prefab = new GameObject(tag.Name);
        prefab.SetActive(false);
        Assets.Prefabs[tag] = prefab;
        return prefab;
    }

    private static T NewBuilding<T>(string name, int cell) where T : KMonoBehaviour, new()
    {
        var building = new GameObject(name).AddComponent<T>();
        building.transform.position = Grid.CellToPos(cell);
        building.gameObject.AddComponent<BuildingHP>();
        Grid.Objects[cell, 1] = building.gameObject;
        return building;
    }

    /// <summary>A new colonist, made from the colonist prefab as the game makes one.</summary>
    public static MinionIdentity AddColonist(string name, Vector3 position)
    {
        GameObject go = Util.KInstantiate(Assets.GetPrefab(MinionConfig.ID));
        go.SetActive(true);
        new MinionStartingStats(new Personality(name, GameTags.Minions.Models.Standard)).Apply(go);
        go.transform.position = position;
        var minion = go.GetComponent<MinionIdentity>();
        Components.LiveMinionIdentities.Add(minion);
        return minion;
    }

    /// <summary>The colony as loaded; a colony loaded before goes first.</summary>
    public static void LoadKlei()
    {
        foreach (KMonoBehaviour behaviour in UnityEngine.Object.FindObjectsOfType<KMonoBehaviour>()) UnityEngine.Object.Destroy(behaviour.gameObject);
        foreach (GameObject prefab in Assets.Prefabs.Values) UnityEngine.Object.Destroy(prefab);
        Components.LiveMinionIdentities.Items.Clear();
        Components.Telepads.Items.Clear();
        Components.Batteries.Items.Clear();
        Components.Toilets.Items.Clear();
        Components.NormalBeds.Items.Clear();
        ElementLoader.elements.Clear();
        Assets.Prefabs.Clear();
        ScreenMessages.Shown.Clear();
        Db.Get().Personalities.All.Clear();
        Db.Get().Attributes.Clear();
        Db.Get().Attributes.AddRange(Attributes.Ids.Select(id => new Klei.AI.Attribute(id, 5f)));

        Element oxygen = NewElement(SimHashes.Oxygen, "OXYGEN", Element.State.Gas, 1f, 293f);
        NewElement(SimHashes.ChlorineGas, "CHLORINEGAS", Element.State.Gas, 1f, 293f);
        NewElement(SimHashes.Helium, "HELIUM", Element.State.Gas, 1f, 293f);
        NewElement(SimHashes.Hydrogen, "HYDROGEN", Element.State.Gas, 1f, 293f);
        NewElement(SimHashes.Methane, "METHANE", Element.State.Gas, 1f, 293f);
        NewElement(SimHashes.CarbonDioxide, "CARBONDIOXIDE", Element.State.Gas, 1f, 293f);
        Element water = NewElement(SimHashes.Water, "WATER", Element.State.Liquid, 500f, 293f);
        NewElement(SimHashes.Magma, "MAGMA", Element.State.Liquid, 500f, 2000f);
        NewElement(SimHashes.CrudeOil, "CRUDEOIL", Element.State.Liquid, 500f, 300f);
        Element rock = NewElement(SimHashes.Rock, "ROCK", Element.State.Solid, 1000f, 293f);
        foreach ((SimHashes id, string name) in new[] { (SimHashes.Copper, "COPPER"), (SimHashes.Iron, "IRON"), (SimHashes.Sand, "SAND") })
        {
            Element ore = NewElement(id, name, Element.State.Solid, 100f, 293f);
            GameObject chunk = NewPrefab(ore.tag);
            chunk.AddComponent<SubstanceChunk>();
            chunk.AddComponent<PrimaryElement>().ElementID = id;
        }

        // Open oxygen above a rock floor two cells deep; a pool of water at the right end.
        Grid.Reset(KLEI_WIDTH, KLEI_HEIGHT, oxygen);
        for (int cell = 0; cell < Grid.CellCount; cell++)
        {
            int x = cell % KLEI_WIDTH, y = cell / KLEI_WIDTH;
            Element element = y < 2 ? rock : y < 4 && x >= KLEI_WIDTH - 4 ? water : oxygen;
            SimMessages.ReplaceAndDisplaceElement(cell, element.id, null, element.defaultValues.mass, element.defaultValues.temperature, 255, 0, -1);
        }
        GameCursor.position = new Vector3(8.5f, 6.5f, 0);

        GameObject minion = NewPrefab(MinionConfig.ID);
        minion.AddComponent<MinionIdentity>();
        minion.AddComponent<MinionModifiers>();
        minion.AddComponent<Health>();
        minion.AddComponent<ChoreProvider>();
        minion.AddComponent<StateMachineController>();
        minion.AddComponent<StandardWorker>();
        NewPrefab("Crate");
        NewPrefab("Critter");
        foreach (string name in new[] { "Nova", "Rook", "Wren" }) Db.Get().Personalities.All.Add(new Personality(name, GameTags.Minions.Models.Standard));

        Components.Telepads.Add(NewBuilding<Telepad>("Telepad", 2 * KLEI_WIDTH + 2));
        new GameObject("Immigration").AddComponent<Immigration>();
        new GameObject("ClusterManager").AddComponent<ClusterManager>();
        foreach ((string name, int x) in new[] { ("Ada", 3), ("Bo", 5), ("Cy", 7) }) AddColonist(name, new Vector3(x, 2, 0));

        foreach (int x in new[] { 9, 10 }) Components.Batteries.Add(NewBuilding<Battery>("Battery", 2 * KLEI_WIDTH + x));
        Components.Toilets.Add(NewBuilding<Toilet>("Toilet", 2 * KLEI_WIDTH + 12));
        foreach (int x in new[] { 13, 14 }) Components.NormalBeds.Add(NewBuilding<Bed>("Bed", 2 * KLEI_WIDTH + x));
        new GameObject("Spill").AddComponent<Moppable>().transform.position = new Vector3(6, 2, 0);

        var research = new GameObject("Research").AddComponent<Research>();
        research.queuedTech.Add(new TechInstance(new Tech("Basics", new Dictionary<string, float> { ["basic"] = 50f, ["advanced"] = 100f })));
    }
}
