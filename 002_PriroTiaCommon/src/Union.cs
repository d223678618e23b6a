using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Numerics;
using System.Reflection;
using System.Runtime.CompilerServices;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PriroTia.Common
{
    /// <summary>
    /// A non-null instance is always one of the two private cases below; a missing value is
    /// represented by a null reference, never by a case wrapping null.
    /// </summary>
    public abstract class Union<T1, T2> : IEquatable<Union<T1, T2>>
    {
        public class Converter : JsonConverter<Union<T1, T2>>
        {
            public override void WriteJson(JsonWriter writer, Union<T1, T2> value, JsonSerializer serializer)
            {
                // The cast selects the union-to-union overload; a bare null would be ambiguous
                // among the T1, T2 and object overloads.
                if (value == (Union<T1, T2>)null)
                {
                    writer.WriteNull();
                    return;
                }

                // Only the held value is written, with no tag for the case, so ReadJson has to
                // infer the case from the token's shape.
                value.Match(
                    v1 => serializer.Serialize(writer, v1),
                    v2 => serializer.Serialize(writer, v2)
                );
            }

            public override Union<T1, T2> ReadJson(JsonReader reader, Type objectType, Union<T1, T2> existingValue, bool hasExistingValue, JsonSerializer serializer)
            {
                // The whole token is buffered so it can be inspected before a target type is
                // chosen.
                JToken token = JToken.Load(reader);
                (Type GenericType, Type ValueType)? type = GuessType(token);
                // No guess, including a JSON null, reads as a null union rather than an error.
                if (!type.HasValue)
                    return null;

                // A guess whose value type is neither T1 nor T2 ends in the exception below.
                if (type.Value.ValueType == typeof(T1))
                    return (Union<T1,T2>)(T1)token.ToObject(type.Value.ValueType, serializer);
                if (type.Value.ValueType == typeof(T2))
                    return (Union<T1,T2>)(T2)token.ToObject(type.Value.ValueType, serializer);
                throw new JsonSerializationException($"Invalid JSON for {typeof(Union<T1,T2>).Name}.");
            }

            /// <summary>
            /// Counts the public properties of each type whose exact, case-sensitive name appears
            /// as a key. With T1 {Id, Name}, T2 {Id, Url} and {"Id":1,"Url":"x"}, the counts are 1
            /// and 2, so T2 wins.
            /// </summary>
            private static (Type GenericType, Type ValueType)? GuessType(JObject obj)
            {
                if (obj == null)
                    return default;

                int guess_t1 = typeof(T1).GetProperties().Count(p => obj.ContainsKey(p.Name));
                int guess_t2 = typeof(T2).GetProperties().Count(p => obj.ContainsKey(p.Name));

                // An object that matches no property, including {}, gives no guess.
                if (guess_t1 == 0 && guess_t2 == 0)
                    return default;

                // Ties go to T1.
                if (guess_t1 >= guess_t2)
                    return (typeof(T1), typeof(T1));

                if (guess_t2 > guess_t1)
                    return (typeof(T2), typeof(T2));

                return default;
            }

            private static (Type GenericType, Type ValueType)? GuessType(JArray array)
            {
                if (array == null)
                    return default;

                // An empty array has nothing to inspect, so the first of T1 and T2 that is a CLR
                // array type is taken.
                if (array.Count == 0)
                {
                    if (typeof(T1).IsArray)
                        return (typeof(T1), typeof(T1));

                    if (typeof(T2).IsArray)
                        return (typeof(T2), typeof(T2));

                    return default;
                }

                // Only the first element is inspected, and only when it is an object; arrays of
                // primitives give no guess.
                if (array.First is JObject first)
                {
                    if (typeof(T1).IsArray)
                        return (typeof(T1), typeof(T1));

                    if (typeof(T2).IsArray)
                        return (typeof(T2), typeof(T2));

                    return GuessType(first);
                }

                return default;
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            private static (Type GenericType, Type ValueType)? GuessType<T>()
                => GuessType(typeof(T));

            /// <summary>
            /// Checks run as exact match, then plain assignability, then the conversion-aware
            /// check; T1 is tried before T2 at each step.
            /// </summary>
            private static (Type GenericType, Type ValueType)? GuessType(Type type)
            {
                if (type == typeof(T1))
                    return (typeof(T1), typeof(T1));

                if (type == typeof(T2))
                    return (typeof(T2), typeof(T2));

                if (type.IsAssignableTo(typeof(T1)))
                    return (type, typeof(T1));

                if (type.IsAssignableTo(typeof(T2)))
                    return (type, typeof(T2));

                if (type.IsAssignableToWithConversion(typeof(T1)))
                    return (type, typeof(T1));

                if (type.IsAssignableToWithConversion(typeof(T2)))
                    return (type, typeof(T2));

                return default;
            }

            /// <summary>
            /// Range check on the parsed integer: 300 fits short but not byte. BigInteger accepts
            /// anything, and non-integral types never fit.
            /// </summary>
            private static bool FitsInType<T>(BigInteger value)
                => typeof(T) switch
                {
                    Type i when i == typeof(sbyte) => value >= sbyte.MinValue && value <= sbyte.MaxValue,
                    Type i when i == typeof(byte) => value >= byte.MinValue && value <= byte.MaxValue,
                    Type i when i == typeof(short) => value >= short.MinValue && value <= short.MaxValue,
                    Type i when i == typeof(ushort) => value >= ushort.MinValue && value <= ushort.MaxValue,
                    Type i when i == typeof(int) => value >= int.MinValue && value <= int.MaxValue,
                    Type i when i == typeof(uint) => value >= uint.MinValue && value <= uint.MaxValue,
                    Type i when i == typeof(long) => value >= long.MinValue && value <= long.MaxValue,
                    Type i when i == typeof(ulong) => value >= ulong.MinValue && value <= ulong.MaxValue,
                    Type i when i == typeof(BigInteger) => true,
                    _ => false
                };

            private static (Type GenericType, Type ValueType) DetermineFloatingPointType(JToken token)
            {
                // By converting to a double first, decimals with unrepresentable values will fail this equality test, falling one size up.
                double serialized = token.ToObject<double>();

                // 0.5 survives the round trip through float; 0.1 does not, so it moves on to
                // decimal.
                if ((float)serialized == serialized && GuessType<float>() is { } floatGuess)
                    return floatGuess;

                if (decimal.TryParse(token.ToString(), out decimal original) && (double)original == serialized && GuessType<decimal>() is { } decimalGuess)
                    return decimalGuess;

                // Double is the fallback whether or not either type accepts it.
                return GuessType<double>() ?? (typeof(double), typeof(double));
            }
            /// <summary>
            /// The first integral type whose range holds the value wins. Union&lt;byte, long&gt;
            /// with 300 gives long, and Union&lt;int, long&gt; with 5 gives int.
            /// </summary>
            private static (Type GenericType, Type ValueType)? GuessType(BigInteger value)
            {
                if (typeof(T1).IsIntegral() && FitsInType<T1>(value))
                    return (typeof(BigInteger), typeof(T1));

                if (typeof(T2).IsIntegral() && FitsInType<T2>(value))
                    return (typeof(BigInteger), typeof(T2));

                return default;
            }

            private static (Type GenericType, Type ValueType)? GuessType(JToken token)
            {
                if (token == null)
                    return default;

                switch (token.Type)
                {
                    // JSON primitives

                    case JTokenType.Null:
                        return default; // We can't guess why a null was sent if its' not representible as a null.

                    case JTokenType.Object:
                        return GuessType((JObject)token);

                    case JTokenType.Array:
                        return GuessType((JArray)token);

                    case JTokenType.Integer:
                        // Reading as BigInteger lets values beyond the long range reach the range
                        // checks instead of overflowing during the read.
                        return GuessType(token.ToObject<BigInteger>()) ?? GuessType<double>() ?? GuessType<decimal>();

                    case JTokenType.Float:
                        return DetermineFloatingPointType(token);

                    case JTokenType.String:
                        return GuessType<string>();

                    case JTokenType.Boolean:
                        return GuessType<bool>();

                    // Complex JSON standard

                    case JTokenType.Date:
                        return GuessType<DateTimeOffset>() ?? GuessType<DateTime>() ?? GuessType<string>();

                    case JTokenType.Bytes:
                        return GuessType<byte[]>();

                    case JTokenType.Guid:
                        // Guid and Uri tokens fall back to string when neither type takes them
                        // directly.
                        return GuessType<Guid>() ?? GuessType<string>();

                    case JTokenType.Uri:
                        return GuessType<Uri>() ?? GuessType<string>();

                    case JTokenType.TimeSpan:
                        return GuessType<TimeSpan>();

                    // There was no JSON standard representation that realistically represents this type.
                    default:
                        // Each attempt swallows its own exception, so a failed T1 read still lets
                        // T2 be tried.
                        try
                        {
                            if (token.ToObject<T1>() != null)
                                return (typeof(T1), typeof(T1));
                        }
                        catch
                        {
                        }
                        try
                        {
                            if (token.ToObject<T2>() != null)
                                return (typeof(T2), typeof(T2));
                        }
                        catch
                        {
                        }
                        return default;
                }
            }
        }

        private class UnionMember1 : Union<T1, T2>, IUnionMember<T1>
        {
            public override Type RealType => typeof(T1);
            /// <summary>
            /// Gives non-generic callers the boxed value without knowing T1.
            /// </summary>
            object IUnionMember.Value => Value;
            public T1 Value { get; }

            public static implicit operator T1(UnionMember1 value)
            {
                return value is null
                    ? default
                    : value.Value;
            }

            /// <summary>
            /// A null T1 yields a null reference, not a case holding null.
            /// </summary>
            public static implicit operator UnionMember1(T1 value)
            {
                return value == null
                    ? default
                    : new UnionMember1(value);
            }

            public UnionMember1(T1 value)
            {
                Value = value;
            }
        }

        private class UnionMember2 : Union<T1, T2>, IUnionMember<T2>
        {
            public override Type RealType => typeof(T2);
            object IUnionMember.Value => Value;
            public T2 Value { get; }

            public static implicit operator T2(UnionMember2 value)
            {
                return value is null
                    ? default
                    : value.Value;
            }

            public static implicit operator UnionMember2(T2 value)
            {
                return value == null
                    ? default
                    : new UnionMember2(value);
            }

            public UnionMember2(T2 value)
            {
                Value = value;
            }
        }

        /// <summary>
        /// Non-generic view so the value can be read without knowing T1 or T2.
        /// </summary>
        internal interface IUnionMember
        {
            object Value { get; }
        }

        private interface IUnionMember<out T> : IUnionMember
        {
            new T Value { get; }
        }



        /// <summary>
        /// The declared case type, not the runtime type of the held value.
        /// </summary>
        public abstract Type RealType { get; }

        /// <summary>
        /// Exactly one callback runs. Any subclass other than the two cases throws.
        /// </summary>
        public void Match(Action<T1> case1, Action<T2> case2)
        {
            switch (this)
            {
                case UnionMember1 u1:
                    case1(u1.Value);
                    return;
                case UnionMember2 u2:
                    case2(u2.Value);
                    return;
                default:
                    throw new InvalidOperationException();
            }
        }

        public TResult Match<TResult>(Func<T1, TResult> case1, Func<T2, TResult> case2)
        {
            return this switch
            {
                UnionMember1 u1 => case1(u1.Value),
                UnionMember2 u2 => case2(u2.Value),
                _ => throw new InvalidOperationException(),
            };
        }


        /// <summary>
        /// Checks the declared case type, so the exception is InvalidCastException.
        /// </summary>
        private void ThrowIfWrongType(Type type)
        {
            if (!(RealType.IsAssignableTo(type)))
                throw new InvalidCastException("Value is not of the correct type.");
        }

        /// <summary>
        /// Null stays null, and the attribute carries that through nullable analysis.
        /// </summary>
        [return: NotNullIfNotNull(nameof(value))]
        public static implicit operator Union<T1, T2>(T1 value)
        {
            if (value == null)
                return null;

            return new UnionMember1(value);
        }

        [return: NotNullIfNotNull(nameof(value))]
        public static implicit operator Union<T1, T2>(T2 value)
        {
            if (value == null)
                return null;

            return new UnionMember2(value);
        }

        /// <summary>
        /// A null union gives default(T1), such as 0 for int, rather than throwing.
        /// </summary>
        public static implicit operator T1(Union<T1, T2> value)
        {
            if (value == null)
                return default;
            value.ThrowIfWrongType(typeof(T1));
            return ((UnionMember1)value).Value;
        }

        public static implicit operator T2(Union<T1, T2> value)
        {
            if (value == null)
                return default;
            value.ThrowIfWrongType(typeof(T2));
            return ((UnionMember2)value).Value;
        }

        /// <summary>
        /// Every overload goes through the static object.Equals, which handles null on either side
        /// and then calls the Equals(object) override. Two nulls compare equal.
        /// </summary>
        public static bool operator ==(Union<T1, T2> left, object right) => Equals(left, right);

        public static bool operator ==(object left, Union<T1, T2> right) => Equals(left, right);

        public static bool operator ==(Union<T1, T2> left, Union<T1, T2> right) => Equals(left, right);

        public static bool operator ==(Union<T1, T2> left, T1 right) => Equals(left, right);

        public static bool operator ==(Union<T1, T2> left, T2 right) => Equals(left, right);

        public static bool operator ==(T1 left, Union<T1, T2> right) => Equals(left, right);

        public static bool operator ==(T2 left, Union<T1, T2> right) => Equals(left, right);



        public static bool operator !=(Union<T1, T2> left, object right) => !(left == right);

        public static bool operator !=(object left, Union<T1, T2> right) => !(left == right);

        public static bool operator !=(Union<T1, T2> left, Union<T1, T2> right) => !(left == right);

        public static bool operator !=(Union<T1, T2> left, T1 right) => !(left == right);

        public static bool operator !=(Union<T1, T2> left, T2 right) => !(left == right);

        public static bool operator !=(T1 left, Union<T1, T2> right) => !(left == right);

        public static bool operator !=(T2 left, Union<T1, T2> right) => !(left == right);



        /// <summary>
        /// Comparison is on the held value: a Union&lt;int, string&gt; holding 5 equals 5, and
        /// equals a Union&lt;string, int&gt; holding 5.
        /// </summary>
        public override bool Equals(object other)
        {
            if (other == null)
                return false;

            if (other is Union<T1, T2> union)
                return Equals(union);

            if (other is Union<T2, T1> swapped)
                return Equals(swapped);

            if (other is T1 value1)
                return Equals(value1);

            if (other is T2 value2)
                return Equals(value2);


            // Catches values that the pattern tests above did not match but whose type is still
            // assignable to T1 or T2.
            if (other.GetType().IsAssignableTo(typeof(T1)))
                return Equals((T1)other);

            if (other.GetType().IsAssignableTo(typeof(T2)))
                return Equals((T2)other);

            return false;
        }

        /// <summary>
        /// Hashes the held value so that a union and a raw value that compare equal also hash
        /// alike; null hashes to 0.
        /// </summary>
        public override int GetHashCode()
        {
            return this switch
            {
                IUnionMember<T1> i1 => i1.Value?.GetHashCode() ?? 0,
                IUnionMember<T2> i2 => i2.Value?.GetHashCode() ?? 0,
                _ => 0
            };
        }

        public bool Equals(Union<T1, T2> other) => Equals<T1, T2>(other);

        public bool Equals(Union<T2, T1> other) => Equals<T2, T1>(other);

        /// <summary>
        /// Unwraps the other union and compares its value with this one through Equals(object).
        /// </summary>
        public bool Equals<T3, T4>(Union<T3, T4> other)
        {
            if (other is IUnionMember<T3> u3)
                return Equals((object)u3.Value);

            if (other is IUnionMember<T4> u4)
                return Equals((object)u4.Value);

            return false;
        }

        public bool Equals(T1 other)
            => this switch
            {
                IUnionMember<T1> u1 => object.Equals(u1.Value, other),
                IUnionMember<T2> u2 => object.Equals(u2.Value, other),
                _ => false
            };

        public bool Equals(T2 other)
            => this switch {
                IUnionMember<T1> u1 => object.Equals(u1.Value, other),
                IUnionMember<T2> u2 => object.Equals(u2.Value, other),
                _ => false
            };
    }
}
