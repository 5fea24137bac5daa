/*
 * Builds a rows-by-columns grid of equal rectangles, each one cellSpacing wide and high, offset
 * from the sensitive area's back-left corner.
 */
using TelnoRen.Common.Units;
namespace TelnoRen.Collect.HardwareVersions
{
    internal static class CellBoundsHelper
    {
        internal static SIRectangle[,] CalculateSinglePadCellBounds(int rows, int columns, SIDistance2D cellSpacing, SIDistance2D sensitiveAreaBackLeftCorner)
        {
            var cellBounds = new SIRectangle[rows, columns];
            for (var rowCount = 0; rowCount < rows; rowCount++)
            {
                for (var colCount = 0; colCount < columns; colCount++)
                {
                    // Rows are flipped so that row 0 gets the largest Y offset; with 32 rows,
                    // rowCount 0 gives rowPosition 31 and an offset of 31 × cellSpacing.Y.
                    var rowPosition = rows - 1 - rowCount;
                    var colPosition = colCount;

                    var cellOffset = new SIDistance2D(colPosition * cellSpacing.X,
                                                    rowPosition * cellSpacing.Y);

                    var pressureStripBackLeftCorner = cellOffset + sensitiveAreaBackLeftCorner;

                    cellBounds[rowCount, colCount] = new SIRectangle(pressureStripBackLeftCorner, cellSpacing.X, cellSpacing.Y);
                }
            }
            return cellBounds;
        }

    }
}
