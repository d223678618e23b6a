/* Stand-in for IL2CPP's managed view of System.Collections.Generic.Dictionary and its pairs. */
namespace Il2CppSystem.Collections.Generic;

public class Dictionary<TKey, TValue> : System.Collections.Generic.Dictionary<TKey, TValue>
{
    /// <summary>Walking the dictionary gives IL2CPP's pairs.</summary>
    public new Enumerator GetEnumerator() => new(base.GetEnumerator());

    public class Enumerator(System.Collections.Generic.IEnumerator<System.Collections.Generic.KeyValuePair<TKey, TValue>> pairs)
    {
        public KeyValuePair<TKey, TValue> Current => new(pairs.Current.Key, pairs.Current.Value);
        public bool MoveNext() => pairs.MoveNext();
    }
}

/// <summary>A pair as IL2CPP shows it: its fields, and the properties over them.</summary>
public struct KeyValuePair<TKey, TValue>(TKey key, TValue value)
{
    public TKey key = key;
    public TValue value = value;
    public TKey Key => key;
    public TValue Value => value;
}
