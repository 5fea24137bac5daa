// Stand-in for UnitsNet.NumberExtensions: the older UnitsNet.Extensions.NumberToLength namespace
// (45.Millimeters()), converting for real through the served UnitsNet.
using System;

namespace UnitsNet.Extensions.NumberToLength
{
    /// <summary>
    /// Turns a number of any numeric type into a <see cref="Length"/> of the named unit.
    /// </summary>
    public static class NumberToLengthExtensions
    {
        public static Length Meters<T>(this T value) where T : IConvertible => Length.FromMeters(value.ToDouble(null));

        public static Length Centimeters<T>(this T value) where T : IConvertible => Length.FromCentimeters(value.ToDouble(null));

        public static Length Millimeters<T>(this T value) where T : IConvertible => Length.FromMillimeters(value.ToDouble(null));

        public static Length Inches<T>(this T value) where T : IConvertible => Length.FromInches(value.ToDouble(null));
    }
}
