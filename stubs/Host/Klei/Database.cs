/*
 * Stand-in for the colony game's database (Db, namespace Database) and the amounts and
 * attributes of its colonists (namespace Klei.AI): the tables the effects look things up in,
 * and each colonist's own amount and attribute values.
 */
using Database;
using Klei.AI;
using UnityEngine;

public partial class Db
{
    private static readonly Db s_instance = new();

    public readonly Database.Amounts Amounts = new();
    public readonly List<Klei.AI.Attribute> Attributes = new();
    public readonly ChoreTypes ChoreTypes = new();
    public readonly DuplicantStatusItems DuplicantStatusItems = new();
    public readonly Personalities Personalities = new();
    public bool initialized;

    public static Db Get() => s_instance;

    /// <summary>Called by the game once, as it starts.</summary>
    public void Initialize() => initialized = true;
}

namespace Database
{
    public partial class Amounts
    {
        public readonly Amount Bladder = new("Bladder", 20f);
        public readonly Amount Breath = new("Breath", 100f);
        public readonly Amount Calories = new("Calories", 3000000f);
        public readonly Amount Stamina = new("Stamina", 80f);
        public readonly Amount Stress = new("Stress", 10f);
        public readonly Amount Temperature = new("Temperature", 37f);

        public IEnumerable<Amount> All => [Bladder, Breath, Calories, Stamina, Stress, Temperature];
    }

    public partial class ChoreTypes
    {
        public readonly ChoreType Vomit = new("Vomit");
    }

    public partial class DuplicantStatusItems
    {
        public readonly StatusItem Vomiting = new("Vomiting");
    }

    public partial class Personalities
    {
        public readonly List<Personality> All = new();

        public Personality GetRandom(Tag model, bool onlyEnabled) => All.Where(p => p.model.Equals(model)).GetRandom();
    }
}

namespace Klei.AI
{
    /// <summary>A kind of amount that colonists have (bladder, calories...), with the value a new colonist starts at.</summary>
    public partial class Amount(string id, float startValue)
    {
        public string Id { get; } = id;
        public float startValue = startValue;

        public AmountInstance Lookup(GameObject go) => go.GetComponent<MinionModifiers>()?.amounts.FirstOrDefault(a => a.amount == this);
    }

    public partial class AmountInstance(Amount amount, float value)
    {
        public Amount amount = amount;
        public float value = value;

        public void ApplyDelta(float delta) => value += delta;

        public void SetValue(float value) => this.value = value;
    }

    public partial class Attribute(string id, float baseValue)
    {
        public string Id { get; } = id;
        public float BaseValue = baseValue;
    }

    public partial class AttributeInstance(Attribute attribute)
    {
        public Attribute Attribute { get; } = attribute;

        public readonly List<AttributeModifier> Modifiers = new();

        public float GetBaseValue() => Attribute.BaseValue;

        public float GetTotalValue() => GetBaseValue() + Modifiers.Sum(m => m.Value);

        public void Add(AttributeModifier modifier) => Modifiers.Add(modifier);
    }

    /// <summary>An amount added to one colonist's attribute, with the text that names it.</summary>
    public partial class AttributeModifier(string attributeId, float value, string description)
    {
        public string AttributeId { get; } = attributeId;
        public float Value { get; } = value;
        public string Description { get; } = description;
    }

    /// <summary>A colonist's attributes by id.</summary>
    public partial class Attributes(IEnumerable<AttributeInstance> instances)
    {
        public static readonly string[] Ids = ["Construction", "Digging", "Machinery", "Athletics", "Learning", "Cooking", "Art", "Caring", "Strength", "Botanist", "Ranching"];

        public readonly List<AttributeInstance> instances = instances.ToList();

        public AttributeInstance Get(string id) => instances.FirstOrDefault(i => i.Attribute.Id == id);
    }
}
