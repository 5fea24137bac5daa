/*
 * Allocates a rows-by-columns array of grid point samples and stores the cell spacing. Rows,
 * Columns and Count are read from the array once, in the constructor, so a 3-by-4 grid gives Count
 * 12.
 */
using TelnoRen.Common.Units;

namespace TelnoRen.Collect.Interfaces
{
    public class PressureGridSample
    {
        public GridPointSample[,] Samples;

        public int Columns { get; private set; }

        public int Count { get; private set; }

        public int Rows { get; private set; }

        public SIDistance2D CellSpacing { get; private set; }

        public PressureGridSample(SIDistance2D cellSpacing, int rows, int columns)
        {
            this.CellSpacing = cellSpacing;
            this.Samples = new GridPointSample[rows, columns];
            this.Rows = this.Samples.GetLength(0);
            this.Columns = this.Samples.GetLength(1);
            this.Count = this.Samples.Length;
        }
    }
}
