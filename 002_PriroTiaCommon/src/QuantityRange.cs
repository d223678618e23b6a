using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PriroTia.Common
{
    /// <summary>
    /// Collection expressions build it through Create, so [2, 5] gives 2..5, and JSON goes through
    /// Converter.
    /// </summary>
    [CollectionBuilder(typeof(QuantityRange), nameof(QuantityRange.Create))]
    [JsonConverter(typeof(QuantityRange.Converter))]
    public readonly struct QuantityRange : IEnumerable<uint>
    {
        public readonly uint Minimum;
        public readonly uint Maximum;


        /// <summary>
        /// True only for the 1..1 range.
        /// </summary>
        public bool IsOne => (Minimum == 1) && (Maximum == 1);


        /// <summary>
        /// default(QuantityRange) skips this constructor and yields 0..0, not 1..1.
        /// </summary>
        public QuantityRange()
            => (Minimum, Maximum) = (1, 1);

        public QuantityRange(uint maximum)
            => (Minimum, Maximum) = (1, maximum);

        /// <summary>
        /// Enforces Minimum &lt;= Maximum. Equal values are allowed, e.g. (3, 3).
        /// </summary>
        public QuantityRange(uint minimum, uint maximum)
        {
            if (minimum > maximum)
                throw new ArgumentException("The minimum value cannot be greater than the maximum value.");

            (Minimum, Maximum) = (minimum, maximum);
        }


        public void Deconstruct(out uint minimum, out uint maximum)
            => (minimum, maximum) = (Minimum, Maximum);

        public static implicit operator (uint,uint)(QuantityRange quantityRange)
            => (quantityRange.Minimum, quantityRange.Maximum);

        public static implicit operator QuantityRange((uint Minimum,uint Maximum) value)
            => new QuantityRange(value.Minimum, value.Maximum);


        public static implicit operator QuantityRange(uint maximum)
            => new QuantityRange(maximum);

        /// <summary>
        /// A negative int throws OverflowException rather than wrapping.
        /// </summary>
        public static implicit operator QuantityRange(int maximum)
            => new QuantityRange(checked((uint)maximum));

        /// <summary>
        /// Only the index values are used, so ..5 gives 0..5.
        /// </summary>
        public static implicit operator QuantityRange(System.Range value)
            => new QuantityRange(
                minimum: checked((uint)value.Start.Value),
                maximum: checked((uint)value.End  .Value));

        /// <summary>
        /// A bound above int.MaxValue throws OverflowException.
        /// </summary>
        public static implicit operator System.Range(QuantityRange value)
            => checked(new System.Range(
                start: (int)value.Minimum,
                end  : (int)value.Maximum));


        IEnumerator IEnumerable.          GetEnumerator() => GetEnumerator();
        /// <summary>
        /// Always yields exactly two values, minimum then maximum, even when equal. This lets a
        /// collection expression round-trip.
        /// </summary>
        public   IEnumerator<uint> GetEnumerator()
        {
            yield return Minimum;
            yield return Maximum;
        }


        /// <summary>
        /// [5] gives 1..5, an empty span gives 1..1, and items beyond the second are ignored.
        /// </summary>
        public static QuantityRange Create(ReadOnlySpan<uint> items)
            => items.Length switch
               {
                   >= 2 => new QuantityRange(items[0], items[1]),
                   1    => new QuantityRange(items[0]),
                   _    => new QuantityRange(),
               };


        /// <summary>
        /// Always writes [min, max]. Reads an array, an object with min/minimum and max/maximum, a
        /// bare integer as the maximum, or null as 1..1. Any other token throws.
        /// </summary>
        private class Converter : JsonConverter<QuantityRange>
        {
            public override void WriteJson(JsonWriter                         writer,
                                           QuantityRange                      value,
                                           Newtonsoft.Json.JsonSerializer     serializer)
            {
                writer.WriteStartArray();

                writer.WriteValue(value.Minimum);
                writer.WriteValue(value.Maximum);

                writer.WriteEndArray();
            }

            public override QuantityRange ReadJson(JsonReader                     reader,
                                                    Type                           objectType,
                                                    QuantityRange                  existingValue,
                                                    bool                           hasExistingValue,
                                                    Newtonsoft.Json.JsonSerializer serializer)
            {
                var retval = reader.TokenType switch
                             {
                                 JsonToken.StartArray =>
                                     new Func<QuantityRange>(() =>
                                     {
                                         try
                                         {
                                             // A JSON null element reads as 1, so [null, 4] gives
                                             // 1..4.
                                             reader.Read();
                                             if (reader.TokenType == JsonToken.EndArray)
                                                 return new QuantityRange();
                                             var min = reader.Value is null ? 1u : Convert.ToUInt32(reader.Value);

                                             reader.Read();
                                             if (reader.TokenType == JsonToken.EndArray)
                                                 return new QuantityRange(min);
                                             var max = reader.Value is null ? 1u : Convert.ToUInt32(reader.Value);

                                             return new QuantityRange(min, max);
                                         }
                                         finally
                                         {
                                             // Leaves the reader on the closing bracket, the last
                                             // token of this value, where Newtonsoft expects a
                                             // converter to stop.
                                             while (reader.TokenType != JsonToken.EndArray && reader.Read()) { }
                                         }
                                     })(),

                                 JsonToken.StartObject =>
                                     ((Func<QuantityRange>)(() =>
                                     {
                                         var jobj = JObject.Load(reader);

                                         // "min" takes precedence over "minimum". A missing key
                                         // defaults to 1.
                                         var min = (int?)(jobj[@"min"] ?? jobj[@"minimum"])?.Value<uint>() ?? 1;
                                         var max = (int?)(jobj[@"max"] ?? jobj[@"maximum"])?.Value<uint>() ?? 1;

                                         return new QuantityRange((uint)min, (uint)max);
                                     }))(),

                                 JsonToken.Integer =>
                                     new QuantityRange(maximum: reader.Value is null ? 1u : Convert.ToUInt32(reader.Value)),

                                 JsonToken.Null =>
                                     new QuantityRange(),

                                 _ => throw new JsonSerializationException()
                             };

                return retval;
            }
        }
    }
}
