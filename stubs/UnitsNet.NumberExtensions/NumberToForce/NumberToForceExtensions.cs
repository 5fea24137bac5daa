// Stand-in for UnitsNet.NumberExtensions: number-to-force extension methods (3.KilogramsForce(),
// 10.Newtons()), converting for real through the served UnitsNet.
using System;

namespace UnitsNet.NumberExtensions.NumberToForce
{
    /// <summary>
    /// Turns a number of any numeric type into a <see cref="Force"/> of the named unit.
    /// </summary>
    public static class NumberToForceExtensions
    {
        public static Force Newtons<T>(this T value) where T : IConvertible => Force.FromNewtons(value.ToDouble(null));

        public static Force KilogramsForce<T>(this T value) where T : IConvertible => Force.FromKilogramsForce(value.ToDouble(null));
    }
}
