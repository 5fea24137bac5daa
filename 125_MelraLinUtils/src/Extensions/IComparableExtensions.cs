/*
 * Clamps a comparable value to the range min to max; a value below min returns min, one above max
 * returns max.
 */
using System;

namespace MelraLin.Utils.Extensions
{
    public static class IComparableExtensions
    {
        public static T Clamp<T>(this T val, T min, T max)
            where T : IComparable<T>
        {
            if (val.CompareTo(min) < 0)
            {
                return min;
            }
            if (val.CompareTo(max) > 0)
            {
                return max;
            }
            return val;
        }
    }
}
