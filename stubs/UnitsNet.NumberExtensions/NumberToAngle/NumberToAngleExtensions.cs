// Stand-in for UnitsNet.NumberExtensions: number-to-angle extension methods (90.Degrees()),
// converting for real through the served UnitsNet.
using System;

namespace UnitsNet.NumberExtensions.NumberToAngle
{
    /// <summary>
    /// Turns a number of any numeric type into an <see cref="Angle"/> of the named unit.
    /// </summary>
    public static class NumberToAngleExtensions
    {
        public static Angle Degrees<T>(this T value) where T : IConvertible => Angle.FromDegrees(value.ToDouble(null));
    }
}
