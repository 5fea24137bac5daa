// Stand-in for UnitsNet.NumberExtensions: the older UnitsNet.Extensions.NumberToTimeSpan namespace
// (2.Seconds() as a TimeSpan).
using System;

namespace UnitsNet.Extensions.NumberToTimeSpan
{
    /// <summary>
    /// Turns a number of any numeric type into a <see cref="TimeSpan"/> of the named unit.
    /// </summary>
    public static class NumberToTimeSpanExtensions
    {
        public static TimeSpan Seconds<T>(this T value) where T : IConvertible => TimeSpan.FromSeconds(value.ToDouble(null));
    }
}
