/*
 * A serializable pressure pad frame holds a 2D grid of integer readings, a timestamp and the cell
 * spacing. The spacing is stored as two plain meter values and exposed as an SIDistance2D through
 * CellSpacing. Clone and the copy constructor both produce a grid independent of the source.
 */
using System;
using TelnoRen.Collect.Interfaces;
using TelnoRen.Common.Units;

namespace TelnoRen.Model.Persistence.FileStorage.PressurePad
{
    [Serializable]
    public class PressureSample : IPressureSample, ICloneable
    {
        public PressureSample()
        {
        }
        /// <summary>
        /// A null source leaves every property at its default, so Data stays null.
        /// </summary>
        public PressureSample(IPressureSample sample)
        {
            if (sample == null)
                return;

            // The source is cloned first so the new sample does not share its grid array. This
            // requires the source to implement ICloneable.
            var _sample = (IPressureSample)((ICloneable)sample).Clone();

            Data = _sample.Data;
            TimeStamp = _sample.TimeStamp;
            CellSpacing = _sample.CellSpacing;
        }

        /// <summary>
        /// Dimension 0 is rows and dimension 1 is columns. Both throw while Data is null.
        /// </summary>
        public int Rows => Data.GetLength(0);

        public int Columns => Data.GetLength(1);
        public double CellSpacingMetersX
        {
            get;
            set;
        }
        public double CellSpacingMetersY
        {
            get;
            set;
        }
        public TimeSpan TimeStamp
        {
            get;
            set;
        }

        public int[,] Data
        {
            get;
            set;
        }
        /// <summary>
        /// The getter rebuilds the value from the two meter fields on every read, and the setter
        /// splits it back into them.
        /// </summary>
        public SIDistance2D CellSpacing
        {
            get
            {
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
            var clone = new PressureSample();
            clone.CellSpacing = new SIDistance2D(CellSpacing.X, CellSpacing.Y);
            // Array.Clone copies the elements, and since they are ints the clone's grid is fully
            // independent.
            clone.Data = (int[,])Data.Clone();
            clone.TimeStamp = TimeStamp;
            return clone;
        }
    }
}
