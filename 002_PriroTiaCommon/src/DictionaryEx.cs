using System.Diagnostics.CodeAnalysis;

namespace PriroTia.Common
{
    public static class DictionaryEx
    {
        /// <summary>
        /// Returns defaultValue when the key is absent instead of throwing; a null key still
        /// throws.
        /// </summary>
        public static V Get<K, V>(this Dictionary<K, V> dictionary, K key, V defaultValue)
        {
            if (!dictionary.ContainsKey(key))
                return defaultValue;

            return dictionary[key];
        }

        /// <summary>
        /// The cast throws InvalidCastException unless action is actually an Action.
        /// </summary>
        public static void Add<K>(this Dictionary<K, Action> dictionary, [DisallowNull] K key, Delegate action)
            => dictionary.Add(key, (Action)action);

    }
}
