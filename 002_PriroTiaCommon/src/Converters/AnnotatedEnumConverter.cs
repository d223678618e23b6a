using System;
using System.Collections.Generic;
using System.Linq;

using Newtonsoft.Json;

namespace PriroTia.Common.Converters
{
    public class AnnotatedEnumConverter<T> : JsonConverter<T> where T : unmanaged, Enum
    {
        [AttributeUsage(AttributeTargets.Field)]
        public class JsonValueAttribute : Attribute
        {
            public readonly String Value;

            public JsonValueAttribute(String value)
            {
                this.Value = value;
            }
        }

        /// <summary>
        /// Built once per T, this maps each member to its attribute or to null.
        /// </summary>
        private readonly static Dictionary<T, JsonValueAttribute> _attributes;

        static AnnotatedEnumConverter() {
            _attributes = EnumEx.GetValues<T>().Select(m => new KeyValuePair<T, JsonValueAttribute>(m, m.GetAttribute<T, JsonValueAttribute>())).ToDictionary();
        }

        public override void WriteJson(JsonWriter writer, T value, JsonSerializer serializer)
        {
            // Values that are not keys of the map, such as combined or cast numbers, throw here.
            JsonValueAttribute attribute = _attributes[value];
            if (attribute != null)
            {
                serializer.Serialize(writer, attribute.Value);
            }
            else
            {
                serializer.Serialize(writer, EnumEx.GetName(value));
            }
        }

        public override T ReadJson(JsonReader reader, Type objectType, T existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            String value = serializer.Deserialize<String>(reader);
            if (value == null)
                return default;
            // The cast to nullable makes a miss come back as null rather than a default pair.
            // Matching ignores case.
            var attribute = _attributes.Cast<KeyValuePair<T,JsonValueAttribute>?>().FirstOrDefault(a => a?.Value?.Value?.Equals(value, StringComparison.InvariantCultureIgnoreCase) ?? false);
            if (attribute != null)
            {
                return attribute.Value.Key;
            }
            else if (Enum.TryParse(value, true, out T parsed))
            {
                return parsed;
            }
            
            // Unmatched text gives default(T) instead of an exception.
            return default;
        }


    }
}
