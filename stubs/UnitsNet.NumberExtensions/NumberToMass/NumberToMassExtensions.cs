// Stand-in for UnitsNet.NumberExtensions: number-to-mass extension methods (80.Kilograms()),
// converting for real through the served UnitsNet.
using System;

namespace UnitsNet.NumberExtensions.NumberToMass
{
    /// <summary>
    /// Turns a number of any numeric type into a <see cref="Mass"/> of the named unit.
    /// </summary>
    public static class NumberToMassExtensions
    {
        public static Mass Kilograms<T>(this T value) where T : IConvertible => Mass.FromKilograms(value.ToDouble(null));
    }
}
