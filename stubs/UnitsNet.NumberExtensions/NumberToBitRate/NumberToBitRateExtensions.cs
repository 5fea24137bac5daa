// Stand-in for UnitsNet.NumberExtensions: number-to-bit-rate extension methods (100.MegabitsPerSecond()),
// converting for real through the served UnitsNet.
using System;

namespace UnitsNet.NumberExtensions.NumberToBitRate
{
    /// <summary>
    /// Turns a number of any numeric type into a <see cref="BitRate"/> of the named unit.
    /// </summary>
    public static class NumberToBitRateExtensions
    {
        public static BitRate BitsPerSecond<T>(this T value) where T : IConvertible => BitRate.FromBitsPerSecond(value.ToDouble(null));

        public static BitRate MegabitsPerSecond<T>(this T value) where T : IConvertible => BitRate.FromMegabitsPerSecond(value.ToDouble(null));
    }
}
