// Stand-in for UnitsNet.NumberExtensions: number-to-frequency extension methods (1000.Hertz()),
// converting for real through the served UnitsNet.
using System;

namespace UnitsNet.NumberExtensions.NumberToFrequency
{
    /// <summary>
    /// Turns a number of any numeric type into a <see cref="Frequency"/> of the named unit.
    /// </summary>
    public static class NumberToFrequencyExtensions
    {
        public static Frequency Hertz<T>(this T value) where T : IConvertible => Frequency.FromHertz(value.ToDouble(null));
    }
}
