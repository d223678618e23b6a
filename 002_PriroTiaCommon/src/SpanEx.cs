using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Linq;

using Newtonsoft.Json.Linq;

namespace PriroTia.Common
{
    /// <summary>
    /// Big-endian readers and allocation-free search helpers over byte and generic spans. Each
    /// method has a Span and a ReadOnlySpan overload, and the Span form forwards to the read-only
    /// one.
    /// </summary>
    public static class SpanEx
    {
        /// <summary>
        /// Reads the first element; an empty span throws IndexOutOfRangeException.
        /// </summary>
        public static byte ReadByte(this in Span<byte> buffer) => buffer[0];
        public static byte ReadByte(this in ReadOnlySpan<byte> buffer) => buffer[0];

        public static sbyte ReadSByte(this in Span<byte> buffer) => (sbyte)buffer[0];
        public static sbyte ReadSByte(this in ReadOnlySpan<byte> buffer) => (sbyte)buffer[0];

        /// <summary>
        /// Multi-byte reads are big-endian and use only the leading bytes. A span shorter than the
        /// value throws ArgumentOutOfRangeException. Example: bytes 01 02 read as ushort give
        /// 0x0102 = 258.
        /// </summary>
        public static ushort ReadUInt16(this in Span<byte> buffer) => BinaryPrimitives.ReadUInt16BigEndian(buffer);
        public static ushort ReadUInt16(this in ReadOnlySpan<byte> buffer) => BinaryPrimitives.ReadUInt16BigEndian(buffer);

        public static short ReadInt16(this in Span<byte> buffer) => BinaryPrimitives.ReadInt16BigEndian(buffer);
        public static short ReadInt16(this in ReadOnlySpan<byte> buffer) => BinaryPrimitives.ReadInt16BigEndian(buffer);

        public static uint ReadUInt32(this in Span<byte> buffer) => BinaryPrimitives.ReadUInt32BigEndian(buffer);
        public static uint ReadUInt32(this in ReadOnlySpan<byte> buffer) => BinaryPrimitives.ReadUInt32BigEndian(buffer);

        public static int ReadInt32(this in Span<byte> buffer) => BinaryPrimitives.ReadInt32BigEndian(buffer);
        public static int ReadInt32(this in ReadOnlySpan<byte> buffer) => BinaryPrimitives.ReadInt32BigEndian(buffer);

        public static ulong ReadUInt64(this in Span<byte> buffer) => BinaryPrimitives.ReadUInt64BigEndian(buffer);
        public static ulong ReadUInt64(this in ReadOnlySpan<byte> buffer) => BinaryPrimitives.ReadUInt64BigEndian(buffer);

        public static long ReadInt64(this in Span<byte> buffer) => BinaryPrimitives.ReadInt64BigEndian(buffer);
        public static long ReadInt64(this in ReadOnlySpan<byte> buffer) => BinaryPrimitives.ReadInt64BigEndian(buffer);

        public static bool IsZero(this in Span<byte> buffer) => ((ReadOnlySpan<byte>)buffer).IsZero();

        /// <summary>
        /// An empty span counts as all zero and returns true.
        /// </summary>
        public static bool IsZero(this in ReadOnlySpan<byte> buffer)
        {
            var value = buffer;

            for (int i = 0; i < value.Length; i++)
                if (value[i] != 0) return false;

            return true;
        }

        public static int IndexOf<T>(this in Span<T> span, Predicate<T> predicate) => ((ReadOnlySpan<T>)span).IndexOf(predicate);

        /// <summary>
        /// Returns the first matching index, or -1 when nothing matches or the span is empty.
        /// </summary>
        public static int IndexOf<T>(this in ReadOnlySpan<T> span, Predicate<T> predicate)
        {
            for (int i = 0; i < span.Length; i++)
            {
                if (predicate(span[i])) return i;
            }

            return -1;
        }

        public static int LastIndexOf<T>(this in Span<T> span, Predicate<T> predicate) => ((ReadOnlySpan<T>)span).LastIndexOf(predicate);

        /// <summary>
        /// Scans from the end, so it returns the highest matching index, or -1.
        /// </summary>
        public static int LastIndexOf<T>(this in ReadOnlySpan<T> span, Predicate<T> predicate)
        {
            for (int i = span.Length - 1; i >= 0; i--)
            {
                if (predicate(span[i])) return i;
            }

            return -1;
        }

        public static JArray ToJArray<T>(this in Span<T> span) => ((ReadOnlySpan<T>)span).ToJArray();

        /// <summary>
        /// Null items become explicit JSON null tokens, so the array keeps the span's length and
        /// positions.
        /// </summary>
        public static JArray ToJArray<T>(this in ReadOnlySpan<T> span)
        {
            JArray array = [];

            for (int i = 0; i < span.Length; i++)
            {
                T item = span[i];
                array.Add(item == null ? JValue.CreateNull() : JToken.FromObject(item));
            }

            return array;
        }

        public static IEnumerable<TResult> Select<TSource, TResult>(this Span<TSource> span, Func<TSource, TResult> selector) => ((ReadOnlySpan<TSource>)span).Select(selector);

        /// <summary>
        /// Runs eagerly into an array because a span cannot be captured by a lazy iterator. The
        /// selector runs for every item before this returns.
        /// </summary>
        public static IEnumerable<TResult> Select<TSource, TResult>(this ReadOnlySpan<TSource> span, Func<TSource, TResult> selector)
        {
            TResult[] results = new TResult[span.Length];

            for (int i = 0; i < span.Length; i++)
                results[i] = selector(span[i]);

            return results;
        }

        /// <summary>
        /// Splits without allocating. Consecutive separators give empty segments: "a,,b" gives "a",
        /// "", "b".
        /// </summary>
        public ref struct SplitEnumerator
        {
            char _separator;
            ReadOnlySpan<char> _span;
            int _index;
            ReadOnlySpan<char> _current;

            public ReadOnlySpan<char> Current { readonly get => _current; private set => _current = value; }

            public SplitEnumerator(ReadOnlySpan<char> span, char separator)
            {
                _separator = separator;
                _span = span;
                _index = 0;
                _current = default;
            }

            /// <summary>
            /// Returns a copy so foreach can drive the struct directly.
            /// </summary>
            public SplitEnumerator GetEnumerator() => this;

            public bool MoveNext()
            {
                // An empty remainder ends the sequence. Empty input yields nothing, and a trailing
                // separator adds no final empty segment: "a,b," gives "a", "b".
                if (_span.IsEmpty) return false;

                var index = _span.IndexOf(_separator);
                if (index == -1)
                {
                    Current = _span;
                    _span = ReadOnlySpan<char>.Empty;
                    return true;
                }

                Current = _span.Slice(0, index);
                _span = _span.Slice(index + 1);
                return true;
            }
        }

        public static SplitEnumerator Split(this ReadOnlySpan<char> span, char separator)
        {
            return new SplitEnumerator(span, separator);
        }
    }
}
