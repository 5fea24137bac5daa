// Stand-in for UnitsNet.NumberExtensions: the older UnitsNet.Extensions.NumberToAngle namespace
// (90.Degrees()), converting for real through the served UnitsNet.
using System;

namespace UnitsNet.Extensions.NumberToAngle
{
    /// <summary>
    /// Turns a number of any numeric type into an <see cref="Angle"/> of the named unit.
    /// </summary>
    public static class NumberToAngleExtensions
    {
        public static Angle Degrees<T>(this T value) where T : IConvertible => Angle.FromDegrees(value.ToDouble(null));

        public static Angle Radians<T>(this T value) where T : IConvertible => Angle.FromRadians(value.ToDouble(null));
    }
}
