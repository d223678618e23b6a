using System.Runtime.CompilerServices;

namespace PriroTia.Common
{
    public static class FloatEx
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Truncate(this ref float value, float limit)
        {
            if (value > limit)
                value = limit;
            if (value < -limit)
                value = -limit;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static float Ring(this float value, float modulus)
        {
            float r = value % modulus;
            return r < 0 ? r + modulus : r;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static float Ring(this float value, float minimum, float maximum)
            => (value - minimum).Ring(maximum - minimum) + minimum;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool IsBetween(this float value, float minimum, float maximum)
        {
            return minimum <= value && value <= maximum;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool OpposingSigns(this float value, float other)
        {
            return (value < 0) ^ (other < 0);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool OpposingNonZeroSigns(this float value, float other)
        {
            return (value < 0 && other > 0 || value > 0 && other < 0);
        }
    }
}
