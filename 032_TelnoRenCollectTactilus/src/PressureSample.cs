using System;
using TelnoRen.Collect.Interfaces;
using TelnoRen.Common.Units;

namespace TelnoRen.Collect.Tactilus
{
    /// <summary>
    /// One pressure-mat reading implementing IPressureSample, so capture code can handle it like
    /// any pressure sample.
    /// </summary>
    public class PressureSample : IPressureSample
    {
        public TimeSpan TimeStamp
        {
            get;
            set;
        }

        /// <summary>
        /// Grid of raw sensor-cell values; setter stores the given array reference.
        /// </summary>
        public int[,] Data
        {
            get;
            set;
        }

        public SIDistance2D CellSpacing
        {
            get;
            set;
        }
    }
}
