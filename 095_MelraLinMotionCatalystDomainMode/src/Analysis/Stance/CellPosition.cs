/*
 * Immutable row-and-column pair; a default instance holds zero for both.
 */
namespace MelraLin.MotionCatalyst.DomainModel.Analysis.Stance;

public struct CellPosition
{
    public readonly int Row;
    public readonly int Column;

    public CellPosition(int row, int column)
    {
        Row = row;
        Column = column;
    }
}
