// Stand-in for UnitsNet.NumberExtensions: number-to-information extension methods (25.Megabytes()),
// converting for real through the served UnitsNet.
using System;

namespace UnitsNet.NumberExtensions.NumberToInformation
{
    /// <summary>
    /// Turns a number of any numeric type into an <see cref="Information"/> of the named unit.
    /// </summary>
    public static class NumberToInformationExtensions
    {
        public static Information Bytes<T>(this T value) where T : IConvertible => Information.FromBytes(value.ToDouble(null));

        public static Information Megabytes<T>(this T value) where T : IConvertible => Information.FromMegabytes(value.ToDouble(null));

        public static Information Gigabytes<T>(this T value) where T : IConvertible => Information.FromGigabytes(value.ToDouble(null));
    }
}
