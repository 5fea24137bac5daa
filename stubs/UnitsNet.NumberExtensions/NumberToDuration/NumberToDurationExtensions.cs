// Stand-in for UnitsNet.NumberExtensions: number-to-duration extension methods (3.Seconds()),
// converting for real through the served UnitsNet.
using System;

namespace UnitsNet.NumberExtensions.NumberToDuration
{
    /// <summary>
    /// Turns a number of any numeric type into a <see cref="Duration"/> of the named unit.
    /// </summary>
    public static class NumberToDurationExtensions
    {
        public static Duration Seconds<T>(this T value) where T : IConvertible => Duration.FromSeconds(value.ToDouble(null));
    }
}
