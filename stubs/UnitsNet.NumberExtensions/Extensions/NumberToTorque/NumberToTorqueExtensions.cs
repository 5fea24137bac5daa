// Stand-in for UnitsNet.NumberExtensions: the older UnitsNet.Extensions.NumberToTorque namespace
// (5.NewtonMeters()), converting for real through the served UnitsNet.
using System;

namespace UnitsNet.Extensions.NumberToTorque
{
    /// <summary>
    /// Turns a number of any numeric type into a <see cref="Torque"/> of the named unit.
    /// </summary>
    public static class NumberToTorqueExtensions
    {
        public static Torque NewtonMeters<T>(this T value) where T : IConvertible => Torque.FromNewtonMeters(value.ToDouble(null));
    }
}
