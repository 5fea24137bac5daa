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

        /// <summary>
        /// Rows and columns of the grid: dimension 0 holds the rows, dimension 1 the columns.
        /// </summary>
        public int Rows
        {
            get { return Data.GetLength(0); }
        }

        public int Columns
        {
            get { return Data.GetLength(1); }
        }

        /// <summary>
        /// The copy has its own grid array, so changing one sample does not change the other.
        /// </summary>
        public object Clone()
        {
            return new PressureSample
            {
                TimeStamp = TimeStamp,
                Data = Data == null ? null : (int[,])Data.Clone(),
                CellSpacing = CellSpacing
            };
        }
    }
}
