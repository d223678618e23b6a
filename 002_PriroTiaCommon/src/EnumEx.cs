/*
 * Provides enum helpers in two layers: the non-generic EnumEx class offers extension methods, and
 * most of them forward to EnumEx<T>, a generic static class whose per-type static fields cache
 * names, values, parsed strings, member infos and attributes. Because each closed EnumEx<T> has
 * its own statics, every enum type gets its own caches, built on first use and shared by all
 * threads through ConcurrentDictionary. The attribute path runs from GetAttribute through the
 * nested AttributeCache to GetMemberInfo and reflection. TryParse feeds the same string cache that
 * Parse fills.
 */
using System.Collections.Concurrent;
using System.Collections.Immutable;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace PriroTia.Common
{
    public static class EnumEx
    {
        public static bool TryGetAttribute<T>(this Enum enumValue, out T value)
        {
            // GetMember is looked up by ToString, so a value with no single member name (for
            // example an undefined 5, which prints as "5") finds no member and the method returns
            // false.
            var memInfo = enumValue.GetType().GetMember(enumValue.ToString());

            if (memInfo.Length == 0)
            {
                value = default;
                return false;
            }

            var attributes = memInfo[0].GetCustomAttributes(typeof(T), false);
            if (attributes.Length == 0)
            {
                value = default;
                return false;
            }

            value = (T)attributes[0];
            return true;
        }
        public static bool TryGetDescription(this Enum enumValue, out string value)
        {
            if (!enumValue.TryGetAttribute(out System.ComponentModel.DescriptionAttribute attribute))
            {
                value = null;
                return false;
            }

            // A DescriptionAttribute whose Description is null still counts as failure, so callers
            // only ever get a non-null text on true.
            value = attribute?.Description;
            return value is not null;
        }

        public static string GetFriendlyName(this Enum enumValue)
        {
            if (enumValue.TryGetDescription(out var value))
                return value;

            // Fallback for values without a description; Enum.GetName returns null when the value
            // matches no declared member.
            return Enum.GetName(enumValue.GetType(), enumValue);
        }

        #region Names/Values

        /// <summary>
        /// <inheritdoc cref="EnumEx{T}.Names"/>
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static ImmutableArray<string> GetNames<T>() where T : unmanaged, Enum
            => EnumEx<T>.Names;

        /// <summary>
        /// <inheritdoc cref="EnumEx{T}.Values"/>
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static ImmutableArray<T> GetValues<T>() where T : unmanaged, Enum
            => EnumEx<T>.Values;

        /// <summary>
        /// Returns the name as string of the provided <paramref name="value"/> for type <typeparamref name="T"/>.
        /// This will always generate the names using <see cref="Enum.GetName{TEnum}(TEnum)"/>.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static string GetName<T>(T value) where T : unmanaged, Enum
            => EnumEx<T>.GetName(value);

        public static string GetNameSlow<T>(this T value, bool includeObsolete = true) where T : unmanaged, Enum
        {
            foreach (var enumValue in EnumEx<T>.Values)
            {
                if (!includeObsolete && value.IsObsolete())
                    continue;

                if (Equals(enumValue, value))
                    return EnumEx<T>.GetName(enumValue);
            }

            return null;
        }

        /// <summary>
        /// Returns an IEnumerable containing all values of <paramref name="value"/>
        /// </summary>
        public static IEnumerable<T> GetFlags<T>(this T value, bool includeZero = false) where T : unmanaged, Enum
        {
            // Reads Enum.GetValues on every call rather than the cached Values array.
            foreach (T flag in (T[])Enum.GetValues(typeof(T)))
            {
                var flagVal = ToUInt64Bits(flag);

                // A zero-valued member would always pass the mask test below, since 0 & x == 0, so
                // it is skipped unless includeZero is set.
                if (!includeZero && flagVal == 0)
                    continue;

                // A flag is yielded only when all its bits are set in value; with A=1, B=2, C=4
                // and value 3, the result is A then B.
                if ((flagVal & ToUInt64Bits(value)) == flagVal)
                    yield return flag;
            }
        }

        /// <summary>
        /// Signed underlying types are widened through Int64 and reinterpreted, so a member of -1
        /// becomes 0xFFFFFFFFFFFFFFFF and keeps every bit set; UInt64 enums are taken directly so
        /// large values do not overflow Int64.
        /// </summary>
        private static ulong ToUInt64Bits<T>(T value) where T : unmanaged, Enum
            => Type.GetTypeCode(typeof(T)) == TypeCode.UInt64 ? Convert.ToUInt64(value) : unchecked((ulong)Convert.ToInt64(value));
        #endregion

        /// <summary>
        /// Enum members are public static fields; an unknown name yields null from GetField and so
        /// returns false.
        /// </summary>
        public static bool IsObsolete<T>(string name) where T : unmanaged, Enum
            => typeof(T).GetField(name, BindingFlags.Public | BindingFlags.Static)?.GetCustomAttribute<ObsoleteAttribute>() != null;

        /// <summary>
        /// Throws for values that have no declared name, since there is no field to inspect.
        /// </summary>
        public static bool IsObsolete<T>(this T value) where T : unmanaged, Enum
            => IsObsolete<T>(EnumEx<T>.GetName(value) ?? throw new ArgumentException("Unknown enumeration value.", nameof(value)));

        public static string ToCamelCase(this Enum value)
            => value.ToString("G").ToCamelCase();

        public static T NextValue<T>(this T value) where T : unmanaged, Enum
        {
            // Uses DistinctValues so that aliases sharing one value do not make the step return
            // the same value again.
            var values = EnumEx<T>.DistinctValues;
            var index = values.IndexOf(value);

            if (index < 0)
                throw new ArgumentException("Only enumerated values are allowed.", nameof(value));

            // Wraps around, so the last value is followed by the first.
            index = ((index + 1) % values.Length);
            return values[index];
        }

        /// <summary>
        /// Maps each enum type to the MethodInfo of EnumEx&lt;TEnum&gt;.GetAttribute, so the
        /// reflective lookup for the non-generic overload happens once per enum type.
        /// </summary>
        private static readonly ConcurrentDictionary<Type, MethodInfo> m_getAttributeMethods = new ConcurrentDictionary<Type, MethodInfo>();
        public static TAttribute GetAttribute<TEnum, TAttribute>(this TEnum enumVal)
           where TEnum : unmanaged, Enum
           where TAttribute : Attribute
            => EnumEx<TEnum>.GetAttribute<TAttribute>(enumVal);

        [Obsolete("This overload causes allocation. The GetAttribute<TEnum, TAttribute> overload is preferred.")]
        public static TAttribute GetAttribute<TAttribute>(this Enum enumVal)
            where TAttribute : Attribute
        {
            var enumType = enumVal.GetType();
            // The cached MethodInfo is still a generic method definition; it is closed over
            // TAttribute below on each call.
            var getAttributeMethod = m_getAttributeMethods.GetOrAdd(enumType, t => typeof(EnumEx<>).MakeGenericType(enumType).GetMethod("GetAttribute"));
            if (getAttributeMethod == null)
                return null;

            // Invoke boxes enumVal into an argument array and dispatches into the same
            // AttributeCache used by the generic overload.
            var result = (TAttribute)getAttributeMethod.MakeGenericMethod(typeof(TAttribute)).Invoke(null, new object[] { enumVal });
            return result;
        }

        /// <summary>
        /// Copies the raw bytes of value into TResult without range checks. The buffer is sized to
        /// fit both types.
        /// </summary>
        public static bool TryConvert<TEnum, TResult>(this TEnum value, out TResult result)
            where TEnum : unmanaged, Enum
            where TResult : unmanaged
        {
            // Sizing to the larger type keeps both the write and the read inside the buffer; with
            // an int-backed value of 258 and a byte result, a little-endian machine reads 2.
            Span<byte> span = stackalloc byte[Math.Max(Unsafe.SizeOf<TEnum>(), Unsafe.SizeOf<TResult>())];
            Unsafe.WriteUnaligned(ref span[0], value);
            result = Unsafe.ReadUnaligned<TResult>(in span[0]);
            // No check is made, so the method always returns true.
            return true;
        }
    }

    /// <summary>
    /// Every member here is static and closed over T, so each enum type has its own copies of the
    /// caches and precomputed arrays.
    /// </summary>
    public static class EnumEx<T> where T : unmanaged, Enum
    {
        /// <summary>
        /// Entries are added per requested value and never removed.
        /// </summary>
        private static readonly ConcurrentDictionary<T, MemberInfo[]> _enumMemberInfoCache = new();
        /// <summary>
        /// Values without a name are cached as null, so repeated lookups of an undefined value skip
        /// Enum.GetName too.
        /// </summary>
        private static readonly ConcurrentDictionary<T, string> _enumStringCache = new();
        /// <summary>
        /// Shared by Parse and TryParse and keyed by the exact input string.
        /// </summary>
        private static readonly ConcurrentDictionary<string, T> _stringEnumCache = new();

        /// <summary>
        /// <inheritdoc cref="Enum.GetNames{TEnum}"/>
        /// </summary>
        public static ImmutableArray<string> Names { get; } = ImmutableCollectionsMarshal.AsImmutableArray(Enum.GetNames<T>().ToArray());

        /// <summary>
        /// <inheritdoc cref="Enum.GetValues{TEnum}"/>
        /// </summary>
        public static ImmutableArray<T> Values { get; } = ImmutableCollectionsMarshal.AsImmutableArray(Enum.GetValues<T>().ToArray());

        /// <summary>
        /// Collection of the enumerated values without duplicates.
        /// </summary>
        public static ImmutableArray<T> DistinctValues { get; } = ImmutableCollectionsMarshal.AsImmutableArray(EnumEx<T>.Values.Distinct().ToArray());

        /// <summary>
        /// ORs the bits of every declared value, starting from zero, into one combined value.
        /// </summary>
        public static T AllFlags { get; } = EnumEx<T>.Values.Aggregate(default(T), (a, v) =>
        {
            var mergedMask = Unsafe.As<T, ulong>(ref a) | Unsafe.As<T, ulong>(ref v);
            return Unsafe.As<ulong, T>(ref Unsafe.AsRef(in mergedMask));
        });

        /// <summary>
        /// Counts aliases separately, because Values keeps duplicates.
        /// </summary>
        public static int Count { get; } = EnumEx<T>.Values.Length;
        public static T MinValue { get; } = EnumEx<T>.Values.Min();
        public static T MaxValue { get; } = EnumEx<T>.Values.Max();

        /// <summary>
        /// Returns the name as string of the provided <paramref name="value"/> for this instance.
        /// This will always generate the names using <see cref="Enum.GetName{TEnum}(TEnum)"/>.
        /// </summary>
        public static string GetName(T value)
        {
            // The static lambda reads only its argument, so no closure is allocated per call.
            return _enumStringCache.GetOrAdd(value, static e => Enum.GetName(typeof(T), e));
        }

        /// <returns>
        /// Returns the enum value parsed from <paramref name="value"/> as <typeparamref name="T"/>.
        /// This will always use <see cref="Enum.Parse(Type, string)"/>.
        /// </returns>
        public static T Parse(string value)
            => _stringEnumCache.GetOrAdd(value, static v => (T)Enum.Parse(typeof(T), v));

        /// <summary>
        /// <inheritdoc cref="TryParse(string, bool, bool, out T)"/> <br/>
        /// This overload will always be case-insensitive.
        /// </summary>
        public static bool TryParse(string value, out T result)
            => TryParse(value, ignoreCase: true, out result);

        /// <summary>
        /// <inheritdoc cref="TryParse(string, bool, bool, out T)"/> <br/>
        /// This overload will not try to match the value against descriptions.
        /// </summary>
        public static bool TryParse(string value, bool ignoreCase, out T result)
            => TryParse(value, ignoreCase, tryDescription: false, out result);

        /// <summary>
        /// Returns <see langword="true"/> or <see langword="false"/> depending on success.
        /// <br/>
        /// If the <paramref name="value"/> is null or whitespace, the method will immediately return false.
        /// <br/><br/>
        /// When <paramref name="tryDescription"/> is <see langword="true"/>, this method will
        /// also compare <paramref name="value"/> against the text of each enum wrapper.
        /// </summary>
        public static bool TryParse(string value, bool ignoreCase, bool tryDescription, out T result)
        {
            if (!string.IsNullOrWhiteSpace(value))
            {
                // A string cached by any earlier call is returned at once, before ignoreCase or
                // tryDescription are considered.
                if (_stringEnumCache.TryGetValue(value, out result))
                    return true;

                // Enum.TryParse also accepts numeric text and comma-separated names, so such
                // strings succeed and are cached here too.
                if (Enum.TryParse(value, ignoreCase, out result))
                {
                    _stringEnumCache[value] = result;
                    return true;
                }

                var comparisonType = (ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal);
                if (tryDescription)
                {
                    // Compares against the ToString text of each wrapper from
                    // EnumWrapper<T>.FromType and takes the first match.
                    foreach (var enumWrapper in EnumWrapper<T>.FromType())
                    {
                        if (string.Equals(value, enumWrapper.ToString(), comparisonType))
                        {
                            result = enumWrapper.Value;
                            _stringEnumCache[value] = result;
                            return true;
                        }
                    }
                }
            }

            result = default;
            return false;
        }

        public static bool TryConvert<TValue>(TValue value, out T result) where TValue : unmanaged
        {
            // Same byte-copy conversion as the extension TryConvert, with the buffer sized to the
            // larger of the two types.
            Span<byte> span = stackalloc byte[Math.Max(Unsafe.SizeOf<T>(), Unsafe.SizeOf<TValue>())];
            Unsafe.WriteUnaligned(ref span[0], value);
            result = Unsafe.ReadUnaligned<T>(in span[0]);
            return true;
        }

        /// <summary>
        /// The long is reinterpreted bit for bit, so -1 becomes ulong.MaxValue and can then match a
        /// member of -1 in a signed enum.
        /// </summary>
        public static bool TryConvert(long value, out T result)
            => TryConvert((ulong)value, out result);

        public static bool TryConvert(ulong value, out T result)
        {
            for (int i = 0; i < EnumEx<T>.Values.Length; i++)
            {
                var testValue = EnumEx<T>.Values[i];
                // Widens each member with the same rule as ToUInt64Bits, so both sides of the
                // comparison use one encoding; the first declared match wins.
                if (value == (Type.GetTypeCode(typeof(T)) == TypeCode.UInt64 ? Convert.ToUInt64(testValue) : unchecked((ulong)Convert.ToInt64(testValue))))
                {
                    result = testValue;
                    return true;
                }
            }

            result = default;
            return false;
        }

        public static MemberInfo[] GetMemberInfo(T value)
        {
            var name = EnumEx<T>.GetName(value);
            // Undefined values have no name, so no member lookup is attempted and nothing is
            // cached for them.
            if (string.IsNullOrWhiteSpace(name))
                return null;

            return _enumMemberInfoCache.GetOrAdd(value, static v => typeof(T).GetMember(EnumEx<T>.GetName(v)));
        }

        public static TAttribute GetAttribute<TAttribute>(T value) where TAttribute : Attribute
            => AttributeCache<TAttribute>.GetAttribute(value);

        /// <summary>
        /// Nesting a generic class gives each pair of enum type and attribute type its own
        /// dictionary without any lookup by type.
        /// </summary>
        private static class AttributeCache<TAttribute> where TAttribute : Attribute
        {
            private static readonly ConcurrentDictionary<T, TAttribute> _cache = new();
            public static TAttribute GetAttribute(T value)
            {
                // A cached null is a real hit, so values known to lack the attribute skip
                // reflection on later calls.
                if (_cache.TryGetValue(value, out var result))
                    return result;

                var memInfo = EnumEx<T>.GetMemberInfo(value);
                if (memInfo == null)
                    return (result = _cache[value] = null);

                foreach (var mem in memInfo)
                {
                    var attributes = mem.GetCustomAttributes(typeof(TAttribute), inherit: false);
                    if (attributes.Length == 0)
                        continue;

                    // Takes the first attribute of the first member that has one and stores it
                    // before returning.
                    return (result = _cache[value] = (TAttribute)attributes[0]);
                }

                return (result = _cache[value] = null);
            }
        }
    }
}
