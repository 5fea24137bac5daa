using System;
using System.Globalization;

namespace MelraLin.Utils.Extensions
{
    public static class DoubleFormatExtensions
    {
        /// <summary>
        /// Rounds value to steps of 1/decimals (10 gives one decimal, 100 two) and writes it in
        /// culture without trailing zeros, e.g. 12.345 with 100 gives "12.35" and 12.0 gives "12".
        /// </summary>
        public static string ToStringWithNDecimals(this double value, int decimals, CultureInfo culture)
        {
            double rounded = decimals > 0 ? System.Math.Round(value * decimals, MidpointRounding.AwayFromZero) / decimals : value;
            return rounded.ToString(culture);
        }
    }
}
