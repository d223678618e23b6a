/* Stand-in for Il2CppInterop's managed views of IL2CPP arrays. */
using System.Collections;

namespace Il2CppInterop.Runtime.InteropTypes.Arrays;

/// <summary>
/// Wraps the given managed array itself, not a native copy, so writes through the indexer change
/// that array.
/// </summary>
public class Il2CppArrayBase<T>(T[] items) : IEnumerable<T>
{
    protected readonly T[] m_items = items;
    public int Length => m_items.Length;
    public T this[int index] { get => m_items[index]; set => m_items[index] = value; }
    public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)m_items).GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => m_items.GetEnumerator();
}

public class Il2CppReferenceArray<T>(T[] items) : Il2CppArrayBase<T>(items) where T : class
{
    public static implicit operator Il2CppReferenceArray<T>(T[] items) => new(items);
}

public partial class Il2CppStructArray<T>(T[] items) : Il2CppArrayBase<T>(items) where T : unmanaged
{
    public static implicit operator Il2CppStructArray<T>(T[] items) => new(items);
}
