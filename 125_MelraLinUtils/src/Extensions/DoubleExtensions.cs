/*
 * Turns a double that is NaN or infinite into a fallback, zero by default.
 */
namespace MelraLin.Utils.Extensions
{
    public static class DoubleExtensions
    {
        public static double Sanitize(this double value, double sanitizeToValue = 0)
        {
            // Finite values pass through unchanged; e.g. 1.0/0 gives 0.
            return double.IsNaN(value) || double.IsInfinity(value) ? sanitizeToValue : value;
        }
    }
}
