using System;

namespace TelnoRen.Video.DirectShow.Misc
{
    /// <summary>
    /// Comparisons of floating point values that ignore rounding noise.
    /// </summary>
    public static class PrecisionTweaks
    {
        /// <summary>Differences at or below this are rounding noise.</summary>
        public const double Tolerance = 1e-10;

        /// <summary>True when the two values differ by no more than Tolerance.</summary>
        public static bool AreEqual(double a, double b)
        {
            return Math.Abs(a - b) <= Tolerance;
        }
    }
}
