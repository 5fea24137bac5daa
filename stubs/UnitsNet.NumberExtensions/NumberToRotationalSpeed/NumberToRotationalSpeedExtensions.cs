// Stand-in for UnitsNet.NumberExtensions: number-to-rotational-speed extension methods (3000.RevolutionsPerMinute()),
// converting for real through the served UnitsNet.
using System;

namespace UnitsNet.NumberExtensions.NumberToRotationalSpeed
{
    /// <summary>
    /// Turns a number of any numeric type into a <see cref="RotationalSpeed"/> of the named unit.
    /// </summary>
    public static class NumberToRotationalSpeedExtensions
    {
        public static RotationalSpeed RevolutionsPerMinute<T>(this T value) where T : IConvertible => RotationalSpeed.FromRevolutionsPerMinute(value.ToDouble(null));
    }
}
