using System;
using System.Collections.Generic;
using System.Linq;
namespace PriroTia.Common;

public static class IListEx
{
    private static readonly Random RNG = new();

    /// <summary>
    /// Each null slot takes the value of its right neighbour in one forward pass; the last slot is
    /// never written.
    /// </summary>
    public static void CompactNotNullElements<TValue>(this IList<TValue> arr)
    {
        var counter = arr.Count - 1;
        for (var i = 0; i < counter; i++)
            if (arr[i] == null) arr[i] = arr[i + 1];
    }

    public static void Add<K>(this IList<(K, Action)> list, [System.Diagnostics.CodeAnalysis.DisallowNull] K value, Delegate action) => list.Add((value, (Action)action));

    public static void Shuffle<TValue>(this IList<TValue> list)
    {
        var n = list.Count;
        while (n > 1)
        {
            n--;
            // k ranges over 0..n inclusive, so an element may stay in place; this keeps every
            // ordering equally likely.
            var k = RNG.Next(n + 1);
            var value = list[k];
            list[k] = list[n];
            list[n] = value;
        }
    }

    public static TValue TakeRandom<TValue>(this IList<TValue> list)
    {
        switch (list.Count)
        {
            // This check guards the empty case, since Next(0) would otherwise return 0 and
            // indexing would fail.
            case <= 0:
                throw new ArgumentException("The collection was empty.", nameof(list));
            default:
                return list[RNG.Next(list.Count)];
        }
    }

    public static int SequenceHash<TValue>(this IList<TValue> sequence) => sequence.Aggregate(487, (current, item) => unchecked(current * 31 + item?.GetHashCode() ?? 0));

    public static TValue[] WithoutNullElements<TValue>(this IList<TValue> arr) => arr.Where(e => e != null).ToArray();

	public static string ToHexString(this IList<byte> bytes)
	{
		var c = new char[bytes.Count * 2];
		for (var i = 0; i < bytes.Count; i++)
		{
			// The mask is -7 when b < 10, giving '0'–'9', and 0 otherwise, giving 'A'–'F', e.g. b
			// = 3 gives 55 + 3 - 7 = 51 ('3') and b = 11 gives 66 ('B').
			var b = bytes[i] >> 4;
			c[i * 2] = (char)(55 + b + (((b - 10) >> 31) & -7));
			b = bytes[i] & 0xF;
			c[(i * 2) + 1] = (char)(55 + b + (((b - 10) >> 31) & -7));
		}
		return new string(c);
	}

    public static void Reverse(this IList<byte> bytes)
    {
        // With an odd count the middle byte is left in place.
        for (int i = 0; i < bytes.Count / 2; i++)
        {
            int rightIndex = bytes.Count - 1 - i;
            byte tmp = bytes[i];
            bytes[i] = bytes[rightIndex];
            bytes[rightIndex] = tmp;
        }
    }
    
	// Optimize for small lists, but revert to a hash (like LINQ) for larger lists to improve performance
    public static void UnionWith<TValue>(this IList<TValue> list, IEnumerable<TValue> other)
    {
	    if (list.Count < 16)
	    {
		    foreach (var item in other)
			    if (!list.Contains(item))
				    list.Add(item);
		    return;
	    }

	    HashSet<TValue> set = null;
	    
	    // Counts items already found in the list. After 16 such hits a hash set built from the
	    // list replaces the linear Contains calls. Items the list already holds but that other
	    // repeats are then filtered through the set.
	    var searchFailures = 0;
	    foreach (var item in other)
	    {
		    if (set != null)
		    {
			    if (set.Add(item))
				    list.Add(item);

			    continue;
		    }
		    
		    if (list.Contains(item))
		    {
			    searchFailures++;
			    if (searchFailures >= 16)
			    {
				    set = [];
				    foreach (var listItem in list)
					    set.Add(listItem);
			    }

			    continue;
		    }
		    
		    list.Add(item);
	    }
    }
}
