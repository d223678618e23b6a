using System.Diagnostics.CodeAnalysis;

namespace PriroTia.Common
{
    public static class IDictionaryEx
    {
        /// <summary>
        /// Throws on the first duplicate key, leaving earlier items already added.
        /// </summary>
        public static void AddRange<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, IEnumerable<KeyValuePair<TKey, TValue>> collection)
        {
            foreach (var item in collection)
                dictionary.Add(item);
        }

        /// <summary>
        /// Not atomic; concurrent callers on a non-thread-safe dictionary may both add and throw.
        /// </summary>
        public static TValue GetOrAdd<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue value)
        {
            if (dictionary.TryGetValue(key, out var v))
                return v;

            dictionary.Add(key, value);
            return value;
        }

        public static TValue GetOrAdd<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, Func<TKey, TValue> valueFactory)
        {
            if (dictionary.TryGetValue(key, out var v))
                return v;

            // The factory runs only on a miss.
            var value = valueFactory(key);
            dictionary.Add(key, value);
            return value;
        }

        public static TValue GetOrAdd<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, Func<TValue> valueFactory)
        {
            if (dictionary.TryGetValue(key, out var v))
                return v;

            var value = valueFactory();
            dictionary.Add(key, value);
            return value;
        }

        /// <summary>
        /// A key whose value is not a TChild is reported as missing.
        /// </summary>
        public static bool TryGetValue<TKey, TChild, Parent>(this IDictionary<TKey, Parent> dictionary, TKey key, [MaybeNullWhen(false)] out TChild value)
            where TChild : Parent
        {
            if (dictionary.TryGetValue(key, out var v) && v is TChild c)
            {
                value = c;
                return true;
            }

            value = default;
            return false;
        }

        public static IEnumerable<TValue> ValuesWithout<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key)
        {
            foreach (var kv in dictionary)
            {
                if (Equals(kv.Key, key))
                    continue;

                yield return kv.Value;
            }
        }

        /// <summary>
        /// Removes only the first key found holding the value; other entries with equal values
        /// stay.
        /// </summary>
        public static bool TryRemove<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TValue value)
        {
            if (!dictionary.TryGetKey(value, out var key))
                return false;


            dictionary.Remove(key);
            return true;
        }

        /// <summary>
        /// Linear scan using object.Equals; the enumeration order of the dictionary decides which
        /// matching key is returned.
        /// </summary>
        public static bool TryGetKey<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TValue value, [MaybeNullWhen(false)] out TKey key)
        {
            foreach (var kv in dictionary)
            {
                if (!Equals(kv.Value, value))
                    continue;

                key = kv.Key;
                return true;
            }

            key = default;
            return false;
        }
    }
}
