using System;
using System.Runtime.Serialization;


namespace PriroTia.Common
{
    public static class SerializationInfoEx
    {
        /// <summary>
        /// Checks that the entry exists first, because GetValue throws for a missing name. Any
        /// failure, including a bad cast, is logged and reported as false.
        /// </summary>
        public static bool TryGetValue<T>(this SerializationInfo info, string name, Type type, out T value)
        {
            try
            {
                var entries = info.GetEnumerator();
                while (entries.MoveNext())
                {
                    if (entries.Current.Name?.Equals(name, StringComparison.Ordinal) ?? false)
                    {
                        value = (T)info.GetValue(name, type);
                        return true;
                    }
                }
            }
            catch (Exception ex) { Log.Error(ex, false); }

            value = default;
            return false;
        }
    }
}
