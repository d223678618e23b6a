using System;
using System.Collections.Generic;
using System.Linq;
namespace PriroTia.Common;

public static class IEnumerableEx
{
	private static readonly Random _rng = new();
	
    public static IEnumerable<IEnumerable<T>> ConcatMany<T>(this IEnumerable<IEnumerable<T>> collection, IEnumerable<IEnumerable<T>> toJoin)
    {
        foreach (var c1 in collection)
        {
            // An empty toJoin passes each c1 through unchanged instead of dropping it, so the
            // result is never emptier than collection.
            if (!toJoin.Any())
                yield return c1;
            else
                foreach (var c in toJoin)
                    yield return c1.Concat(c);
        }
    }

    public static IEnumerable<IEnumerable<T>> ConcatMany<T>(this IEnumerable<T> collection, IEnumerable<IEnumerable<T>> toJoin)
    {
        // With nothing to join, the collection itself is yielded once, so callers always get at
        // least one sequence.
        if (!toJoin.Any())
            yield return collection;
        else
            foreach (var c in toJoin)
                yield return collection.Concat(c);
    }

    public static IEnumerable<IEnumerable<T>> ConcatMany<T>(this IEnumerable<IEnumerable<T>> collection, IEnumerable<T> toJoin) => collection.Select(c1 => c1.Concat(toJoin));

    public static IEnumerable<T> EmptyIfNull<T>(this IEnumerable<T> collection) => collection ?? Array.Empty<T>();

    public static IEnumerable<IEnumerable<T>> WhereAny<T>(this IEnumerable<IEnumerable<T>> collection, Func<T, bool> predicate) => collection.Where(x => x.Any(predicate));

    public static IEnumerable<IEnumerable<T>> WhereAll<T>(this IEnumerable<IEnumerable<T>> collection, Func<T, bool> predicate) => collection.Where(x => x.All(predicate));
    
    public static IEnumerable<TSource> Except<TSource>(this IEnumerable<TSource> source, TSource value) => source.Where(v => !Equals(v, value));
    
    public static IEnumerable<TSource> WhereNot<TSource>(this IEnumerable<TSource> source, Func<TSource, bool> predicate) => source.Where(value => !predicate.Invoke(value));
    
    public static bool ContainsSequence<TSource>(this IEnumerable<TSource> source, IEnumerable<TSource> sequence, IEqualityComparer<TSource> comparer = null)
    {
        if (source == null)
			throw new ArgumentNullException(nameof(source));

		// Both inputs are counted up front, so each is enumerated more than once; a longer
		// sequence skips the loop and returns false.
		int sourceCount = source.Count(), sequenceCount = sequence.Count();
        // An empty sequence matches at i = 0 and returns true. A null comparer falls back to the
        // default equality.
        for (int i = 0; i <= sourceCount - sequenceCount; ++i)
            if (source.Skip(i).Take(sequenceCount).SequenceEqual(sequence, comparer))
                return true;
        return false;
    }
    
    public static T TakeRandom<T>(this IEnumerable<T> source)
    {
        // The source is enumerated twice, once to count and once to pick. When empty, Next(0, 0)
        // returns 0, the loop finds nothing and the throw below fires.
        int count = source.Count();
        int selectedIndex = _rng.Next(0, count);
        int i = 0;
        foreach (T item in source)
        {
            if (i == selectedIndex)
                return item;
            i++;
        }
        throw new ArgumentException("The collection was empty.", nameof(source));
    }

    /// <summary>
    /// The seed is a single empty sequence, so an empty source yields one empty combination, while
    /// any empty inner set yields none. Each later set's item is appended, e.g. [[1,2],[3]] gives
    /// [1,3], [2,3].
    /// </summary>
    public static IEnumerable<IEnumerable<T>> CrossProduct<T>(this IEnumerable<IEnumerable<T>> source) =>
		source.Aggregate(
	        new[] { Enumerable.Empty<T>() }.AsEnumerable(), 
	        (acc, src) => src.SelectMany(x => acc.Select(a => a.Concat(new[] { x })))
		);
	
	public static K CrossProduct<T, K>(this IEnumerable<IEnumerable<T>> source, Func<IEnumerable<IEnumerable<T>>, K> joiner) => joiner(source.CrossProduct());
	
	public static int IndexOfKey<K, V>(this IEnumerable<KeyValuePair<K, V>> enumerable, K key)
	{
		int i = 0;
		foreach (var p in enumerable)
		{
			if (p.Key.Equals(key))
				return i;
			i++;
		}

		return -1;
	}

    public static IEnumerable<TSource> DistinctBy<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector, IEqualityComparer<TKey> comparer)
    {
        if (source == null) throw new ArgumentNullException(nameof(source));
        if (keySelector == null) throw new ArgumentNullException(nameof(keySelector));

        // Only the first element for each key is kept, in source order. A null comparer uses the
        // default key equality.
        var knownKeys = new HashSet<TKey>(comparer);
        foreach (TSource element in source)
            if (knownKeys.Add(keySelector(element)))
                yield return element;
    }

    public static byte GetChecksum(this Span<byte> array)
    {
        // The sum wraps modulo 256 in a byte, e.g. 200 + 100 gives 44.
        byte sum = 0;

        for (int i = 0; i < array.Length; i++)
            sum += array[i];

        return sum;
    }
    
    
    public static bool Overlaps<T>(this IEnumerable<T> arr, IEnumerable<T> other) => arr.Intersect(other).Any();
    public static bool Overlaps<T>(this IEnumerable<T> arr, IEnumerable<T> other, IEqualityComparer<T> comparer) => arr.Intersect(other, comparer).Any();
    
    public static int IndexOf<T>(this IEnumerable<T> sequence, Predicate<T> predicate)
	{
		int i = 0;
		foreach (var item in sequence)
			if (predicate(item))
				return i;
			else i++;
		return -1;
	}
}
