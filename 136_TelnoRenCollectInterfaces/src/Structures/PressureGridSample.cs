/*
 * Grid of cell samples sized at construction; Rows, Columns and Count are read back from the
 * array, e.g. 3 by 4 gives Count 12.
 */
namespace TelnoRen.Collect.Interfaces.Structures
{
    public class PressureGridSample
    {
        public int Columns { get; private set; }
        public int Count { get; private set; }
        public CellSample[,] Samples;
        public int Rows { get; private set; }

        public PressureGridSample(int rows, int columns)
        {
            // Cells start null until they are filled.
            Samples = new CellSample[rows, columns];
            Rows = Samples.GetLength(0);
            Columns = Samples.GetLength(1);
            Count = Samples.Length;
        }
    }
}
