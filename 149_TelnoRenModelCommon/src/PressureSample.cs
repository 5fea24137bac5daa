using System;
using TelnoRen.Collect.Interfaces;
using TelnoRen.Common.Units;

namespace TelnoRen.Model.Common
{
    public class PressureSample : IPressureSample
    {
        public PressureSample(int[,] sample, SIDistance2D cellSpacing, TimeSpan time)
        {
            // The grid is copied, so changes to the caller's array do not reach this sample.
            Data = (Int32[,])sample.Clone();
            CellSpacing = cellSpacing;
            TimeStamp = time;
        }

        public PressureSample(IPressureSample sample)
        {
            // A null source leaves Data null, and in that case Rows and Columns will throw.
            if (sample == null) return;
            // The source has to implement ICloneable, otherwise the cast throws an
            // InvalidCastException.
            var clonedSample = (IPressureSample) ((ICloneable) sample).Clone();
            Data = clonedSample.Data;
            TimeStamp = clonedSample.TimeStamp;
            CellSpacing = clonedSample.CellSpacing;
        }

        /// <summary>
        /// Gets the number of rows in the sample <see cref="Data"/>.
        /// </summary>
        public Int32 Rows
        {
            // Dimension 0 holds the rows and dimension 1 holds the columns of the pressure grid.
            get { return Data.GetLength(0); }
        }

        /// <summary>
        /// Gets the number of columns in the sample <see cref="Data"/>.
        /// </summary>
        public Int32 Columns
        {
            get { return Data.GetLength(1); }
        }

        /// <summary>
        /// Gets or sets the spacing of the cell X (in meters)
        /// </summary>
        public Double CellSpacingMetersX { get; set; }

        /// <summary>
        /// Gets or sets the spacing of the cell Y (in meters)
        /// </summary>
        public Double CellSpacingMetersY { get; set; }
        
        /// <summary>
        /// The time stamp of this sample as a <see cref="TimeSpan"/>.
        /// </summary>
        public TimeSpan TimeStamp { get; set; }

        public Int32[,] Data { get; set; }

        /// <summary>
        /// Gets or sets the cell spacing for this sample
        /// </summary>
        public SIDistance2D CellSpacing
        {
            get
            {
                // The spacing is stored as two doubles in meters and rebuilt on each read, so the
                // value returned is never the same object that was set.
                return SIDistance2D.FromMeters(CellSpacingMetersX, CellSpacingMetersY);
            }
            set
            {
                CellSpacingMetersX = value.X.Meters;
                CellSpacingMetersY = value.Y.Meters;
            }
        }

        public object Clone()
        {
            // Copies the grid through the first constructor, so the clone shares no array with
            // this sample.
            return new PressureSample(Data, CellSpacing, TimeStamp);
        }
    }
}
