/*
 * Maps NaN and positive or negative infinity to a fallback value, zero unless one is given, and
 * leaves every finite float unchanged.
 */
namespace MelraLin.Utils.Extensions
{
    public static class FloatExtensions
    {
        private static float Sanitize(this float value, float sanitizeToValue = 0)
        {
            return float.IsInfinity(value) || float.IsNaN(value) || float.IsNegativeInfinity(value)
                   || float.IsPositiveInfinity(value)
                       ? sanitizeToValue
                       : value;
        }
    }
}
