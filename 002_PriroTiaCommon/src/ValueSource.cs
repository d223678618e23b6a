using System;

namespace PriroTia.Common
{
    /// <summary>
    /// Holds either a fixed value or a function that is called again on every GetValue; a default
    /// instance yields default(T).
    /// </summary>
    public readonly struct ValueSource<T>
    {
    #nullable disable
        private readonly object _value;

        public ValueSource(T value)
        {
            _value = value;
        }

        public ValueSource(Func<T> sourceFunction)
        {
            _value = sourceFunction;
        }

        /// <summary>
        /// Rejecting other delegates guarantees GetValue finds a Func&lt;T&gt; here.
        /// </summary>
        public ValueSource(Delegate sourceFunction)
        {
            if (!(sourceFunction is Func<T>))
                throw new ArgumentException($"The delegate was not convertible to {nameof(Func<T>)}<{typeof(T).Name}>.", nameof(sourceFunction));

            _value = sourceFunction;
        }

        /// <summary>
        /// T is tested first, so when a function is itself a T it is returned, not called. A stored
        /// null matches nothing and yields default.
        /// </summary>
        public T GetValue() => _value switch
        {
            T value => value,
            Func<T> function => function(),
            _ => default,
        };


        public static implicit operator T (ValueSource<T> source) => source.GetValue();


        public static implicit operator ValueSource<T> (T value) => new(value);

        public static implicit operator ValueSource<T> (Func<T> sourceFunction) => new(sourceFunction);

        public static implicit operator ValueSource<T> (Delegate sourceFunction) => new(sourceFunction);
    }
}
