/* Stand-in for the stack of labelled multipliers of the game under Il2CppScheduleOne (movement speed). */
namespace Il2CppScheduleOne.Tools;

public partial class FloatStack
{
    public enum EStackMode { Multiply }

    public partial class StackEntry(string label, float value, EStackMode mode, int order)
    {
        public string Label { get; } = label;
        public float Value { get; } = value;
        public EStackMode Mode { get; } = mode;
        public int Order { get; } = order;
    }

    public List<StackEntry> Entries { get; } = new();

    public void Add(StackEntry entry) => Entries.Add(entry);

    public void Remove(string label) => Entries.RemoveAll(e => e.Label == label);
}
