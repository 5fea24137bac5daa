/*
 * Small value types for stance code: a row and column cell index, and a generic pair of extremes
 * whose ToString prints Min then Max.
 */
namespace TelnoRen.Model.DataComputation.Stance
{
    public struct CellPosition
    {
        public int Row;
        public int Column;

        public CellPosition(int row, int column)
        {
            Row = row;
            Column = column;
        }
    }

    /// <summary>max, min
    /// as some properties of a list</summary>
    struct MinMax<T>
    {
        public T Max;
        public T Min;

        public override string ToString()
        {
            return string.Format("Min[{0}] Max[{1}]", Min, Max);
        }
    }
}
