using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Il2CppScheduleOne.Effects;
using static PriroTia.PriroTiaMod;

namespace PriroTia.Delegates.Effects.Implementations
{
    public static class StatusFactory
    {
        private static Dictionary<string, Type>? s_statusTypes;
        /// <summary>
        /// Built once on first access and cached, even if empty after a failed scan.
        /// </summary>
        public static IReadOnlyDictionary<string, Type> StatusTypes => s_statusTypes ??= LoadStatusTypes();
        public static IEnumerable<string> KnownStatuses => StatusTypes.Values.Select(t => t.Name).Distinct().OrderBy(n => n);

        private static Dictionary<string, Type> LoadStatusTypes()
        {
            Dictionary<string, Type> dict = new(StringComparer.OrdinalIgnoreCase);

            // Every concrete status type in the game's effects namespace is mapped by its name
            try
            {
                var spicy = typeof(Spicy);
                var baseType = spicy.BaseType;
                // Spicy's base type serves as the filter only when it is a real parent in the same
                // namespace; otherwise every concrete class in that namespace qualifies.
                if (baseType == null || baseType == typeof(object) || baseType.Namespace != spicy.Namespace)
                    baseType = null;
                
                foreach (var type in spicy.Assembly.GetTypes())
                {
                    if (!type.IsClass || type.IsAbstract) continue;
                    if (type.Namespace != spicy.Namespace) continue;
                    // Skip the shared base itself so only concrete subclasses are listed.
                    if (type == baseType) continue;
                    if (baseType != null && !baseType.IsAssignableFrom(type))
                        continue;
                    // Activator.CreateInstance later needs a public parameterless constructor, so
                    // types without one are never mapped.
                    if (type.GetConstructor(Type.EmptyTypes) == null)  continue;
                    // Keys ignore case, so names differing only by case overwrite each other and
                    // the last one enumerated wins.
                    dict[type.Name] = type;
                }
            }
            catch (Exception ex)
            {
                PriroTiaMod.Instance.Logger.Error($"Unable to enumerate player status types: {ex}");
            }

            if (dict.Count == 0)
                PriroTiaMod.Instance.Logger.Warning("No player status types were found in the game assembly.");
            else
                PriroTiaMod.Instance.Logger.Msg($"Found {dict.Count} player status types: {string.Join(", ", dict.Values.Select(t => t.Name).OrderBy(n => n))}");

            return dict;
        }

        public static object? CreateStatus(string key)
        {
            if (string.IsNullOrWhiteSpace(key)) return null;

            if (!StatusTypes.TryGetValue(key, out var type))
                return null;
            
            // Returns null rather than throwing when construction fails or the key is blank or
            // unknown.
            try { return Activator.CreateInstance(type); }
            catch (Exception ex)
            {
                PriroTiaMod.Instance.Logger.Error($"Unable to construct player status '{key}': {ex}");
                return null;
            }
        }
    }
}
