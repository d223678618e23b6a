using System;
using System.Collections.Generic;
using System.Linq;

namespace PriroTia.Common
{
    /// <summary>
    /// Wraps one enum value; ToString gives its description, or its name when it has none.
    /// </summary>
    public readonly struct EnumWrapper<T> where T : unmanaged, Enum
    {
        private readonly T _value;

        private EnumWrapper(T value)
        {
            _value = value;
        }

        /// <summary>
        /// One wrapper per declared value of T, in declaration order.
        /// </summary>
        public static IEnumerable<EnumWrapper<T>> FromType()
            => EnumEx<T>.Values.Select(v => new EnumWrapper<T>(v));

        public T Value => _value;

        public override string ToString() => _value.GetFriendlyName();
    }
}
