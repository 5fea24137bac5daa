/*
 * Immutable pair of a row index and a column index, set once by the constructor.
 */
namespace TelnoRen.Model.Analysis.Stance
{
    public struct CellPosition
    {
        public readonly int Row;
        public readonly int Column;

        public CellPosition(int row, int column)
        {
            Row    = row;
            Column = column;
        }
    }
}
