/*
 * Limits a double to a range by replacing it with the nearer bound.
 */
namespace TelnoRen.Utilities.Extensions
{
    public static class NumericExtensions
    {
        public static double Clamp(this double val, double min, double max)
        {
             if (val > max)
             {
                 val = max;
             }
             // Min is checked last, so it wins when min exceeds max: 5 with min 10 and max 0
             // returns 10.
             if (val < min)
             {
                 val = min;
             }
 
             return val;
        }
    }
}
