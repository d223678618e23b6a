using System.Collections;
using System.Collections.Generic;

namespace PriroTia.Common
{
    /// <summary>
    /// Enumerable that yields one value exactly once. Being a struct with a struct enumerator,
    /// foreach over it does not allocate.
    /// </summary>
    public readonly struct SingletonEnumerable<T> : IEnumerable<T>
    {
        private readonly T _value;


        public SingletonEnumerable(T value)
            => _value = value;


        IEnumerator<T> IEnumerable<T>.GetEnumerator() => GetEnumerator();
        IEnumerator    IEnumerable.   GetEnumerator() => GetEnumerator();

        public SingletonEnumerator GetEnumerator()
            => new SingletonEnumerator(_value);


        public struct SingletonEnumerator : IEnumerator<T>
        {
            private T    _value;
            private bool _has_moved;


            public SingletonEnumerator(T value)
                => (_value, _has_moved) = (value, false);


            /// <summary>
            /// Returns the value even before MoveNext or after enumeration ends.
            /// </summary>
            public T Current => _value;

            object IEnumerator.Current => Current;


            public bool MoveNext()
            {
                if (_has_moved) return false;

                _has_moved = true;

                return true;
            }

            /// <summary>
            /// Allows the same enumerator to yield the value again.
            /// </summary>
            public void Reset() => _has_moved = false;


            public void Dispose() { }
        }
    }
}
