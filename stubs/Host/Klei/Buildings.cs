/*
 * Stand-in for the colony game's buildings, spills and research (global namespace): batteries
 * with their joules, toilets with the flushes since their last cleaning, beds, building hit
 * points (lowered by the building-damage event), the active world, spills that a mop takes
 * away, and the research queue with each tech's costs and points.
 */
using UnityEngine;

public enum GameHashes
{
    ResearchPointsChanged,
    /// <summary>A building takes damage (data: BuildingHP.DamageSourceInfo).</summary>
    BuildingDamage = -794517298,
}

public partial class Battery : KMonoBehaviour
{
    public float capacity = 20000f;
    public float joules;

    public float JoulesAvailable => joules;

    public void AddEnergy(float joules) => this.joules += joules;

    public void ConsumeEnergy(float joules) => this.joules -= joules;
}

public partial class Toilet : KMonoBehaviour
{
    public partial class StatesInstance(Toilet master) : StateMachine.Instance
    {
        public Toilet master = master;
        public Chore cleanChore;

        public void CreateCleanChore() => cleanChore = new Chore();

        private void OnCleanComplete(Chore chore)
        {
            master.flushesUsed = 0;
            cleanChore = null;
        }
    }

    public StatesInstance smi;
    /// <summary>Flushes since the toilet was last cleaned.</summary>
    public int flushesUsed;
    public StandardWorker lastUser;

    private void Awake() => smi = new StatesInstance(this);

    public void FlushMultiple(StandardWorker worker, int flushes)
    {
        lastUser = worker;
        flushesUsed += flushes;
    }
}

public partial class Bed : KMonoBehaviour { }

public partial class BuildingHP : KMonoBehaviour
{
    public partial struct DamageSourceInfo
    {
        public int damage;
        public string source, popString;
    }

    public int MaxHitPoints = 100;
    public int HitPoints = 100;
    public DamageSourceInfo lastDamage;

    public void Repair(int repairAmount) => HitPoints = Math.Min(MaxHitPoints, HitPoints + repairAmount);

    public override void OnEvent(int hash, object data)
    {
        if (hash != (int)GameHashes.BuildingDamage) return;
        lastDamage = (DamageSourceInfo)data;
        HitPoints = Math.Max(0, HitPoints - lastDamage.damage);
    }
}

public partial class ClusterManager : KMonoBehaviour
{
    public static ClusterManager Instance;

    public int activeWorldId;

    private void Awake() => Instance = this;
}

/// <summary>A spill on the floor: its mass goes down as it is mopped, and it is gone at none.</summary>
public partial class Moppable : KMonoBehaviour
{
    public float mass = 10f;

    private void MopTick(float amount)
    {
        mass = Math.Max(0f, mass - amount);
        if (mass == 0f) Destroy(gameObject);
    }
}

public partial class Tech(string id, Dictionary<string, float> costs)
{
    public string Id { get; } = id;
    public readonly Dictionary<string, float> costsByResearchTypeID = costs;
}

public partial class ResearchPointInventory
{
    public readonly Dictionary<string, float> PointsByTypeID = new();

    public void AddResearchPoints(string researchTypeID, float points) => PointsByTypeID[researchTypeID] = PointsByTypeID.GetValueOrDefault(researchTypeID) + points;

    public void RemoveResearchPoints(string researchTypeID, float points) => PointsByTypeID[researchTypeID] = PointsByTypeID.GetValueOrDefault(researchTypeID) - points;
}

public partial class TechInstance(Tech tech)
{
    public readonly Tech tech = tech;
    public readonly ResearchPointInventory progressInventory = new();
    public bool complete;
}

/// <summary>The research queue, active research first; a completed tech leaves the queue.</summary>
public partial class Research : KMonoBehaviour
{
    public static Research Instance;

    public readonly List<TechInstance> queuedTech = new();
    public readonly List<TechInstance> completed = new();
    /// <summary>What the research buildings were told, last one last.</summary>
    public readonly List<GameHashes> notified = new();

    private void Awake() => Instance = this;

    public TechInstance GetActiveResearch() => queuedTech.FirstOrDefault();

    public void CompleteQueue()
    {
        foreach (TechInstance tech in queuedTech)
        {
            foreach ((string type, float cost) in tech.tech.costsByResearchTypeID) tech.progressInventory.PointsByTypeID[type] = cost;
            tech.complete = true;
            completed.Add(tech);
        }
        queuedTech.Clear();
    }

    private void NotifyResearchCenters(GameHashes hash, object data) => notified.Add(hash);
}
