using System;

namespace PriroTia.Common
{
    /// <summary>
    /// A time span measured in seconds, the SI unit of time. Casting to TimeSpan throws when the
    /// value is out of TimeSpan's range or NaN.
    /// </summary>
    public readonly struct SITimeSpan(double totalSeconds)
    {
        public double TotalSeconds { get; } = totalSeconds;

        public static explicit operator TimeSpan(SITimeSpan value) => TimeSpan.FromSeconds(value.TotalSeconds);
    }
}
