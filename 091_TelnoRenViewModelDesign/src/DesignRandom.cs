using System;

namespace TelnoRen.ViewModel.Design
{
    /// <summary>
    /// Class DesignRandom.
    /// </summary>
    public static class DesignRandom
    {
        /// <summary>
        /// The random
        /// </summary>
        public static Random Random = new Random();
        /// <summary>
        /// Random long value
        /// </summary>
        /// <returns>System.Int64.</returns>
        public static long RandLong()
        {
            // Only ever returns 0 to int.MaxValue - 1, never a negative or a full 64-bit value.
            return Random.Next(int.MaxValue);
        }

    }
}
