/*
 * Lays out one pad as a uniform grid. The constructor crops the pad size by its margins to get the
 * sensitive area, then divides that area into equal cells. CalculateCellBounds then places each
 * cell by its row and column. Rows and Columns always equal the pad's own counts.
 */
using TelnoRen.Common.Units;

namespace TelnoRen.Collect.HardwareVersions
{
    public class SinglePressurePadLayout : IPressurePadLayout 
    {
        private readonly SIMargins _padSensitiveAreaMargins;

        public int InternalPadRows { get; private set; }
        public int InternalPadColumns { get; private set; }

        public SIDistance2D InternalPadSize { get; private set; }

        public SIDistance2D Size { get; private set; }
        public SIRectangle SensitiveBounds { get; private set; }
        
        public SIDistance2D CellSpacing { get; private set; }

        public int Rows { get; private set; }
        public int Columns { get; private set; }

        public InternalPadLayoutType LayoutType { get { return InternalPadLayoutType.SinglePad; } }

        public SIRectangle[,] CalculateCellBounds(bool includeInsensitiveMargin)
        {
            var cellBounds = new SIRectangle[Rows, Columns];
            for (var realRow = 0; realRow < Rows; realRow++)
            {
                for (var realCol = 0; realCol < Columns; realCol++)
                {
                    var displayRow = Rows - 1 - realRow; // Upside-down so we can index [0,0] as upper left corner
                    var displayCol = realCol;

                    // This is the offset in whole cells from the grid origin; for example, realRow
                    // 0 and realCol 2 in a 32-row grid give (2 × CellSpacing.X, 31 ×
                    // CellSpacing.Y).
                    var cellOffset = new SIDistance2D(displayCol * CellSpacing.X,
                                                      displayRow * CellSpacing.Y);

                    var cellPos = cellOffset;

                    // Without the flag, positions are measured from the sensitive area's corner.
                    // With it, the sensitive area's bottom-left is added, so positions are
                    // measured from the pad's edge instead.
                    if (includeInsensitiveMargin)
                    {
                        cellPos += SensitiveBounds.BottomLeft;
                    }
                    cellBounds[realRow, realCol] = new SIRectangle(cellPos, CellSpacing.X, CellSpacing.Y);
                }
            }
            return cellBounds;
        }

        public SinglePressurePadLayout(int padRows, int padColumns, SIDistance2D padDimensions, SIMargins padSensitiveAreaMargins)
        {
            _padSensitiveAreaMargins = padSensitiveAreaMargins;
            InternalPadColumns = padColumns;
            InternalPadRows = padRows;
            InternalPadSize = padDimensions;
            Rows = InternalPadRows;
            Columns = InternalPadColumns;
            Size = new SIDistance2D(InternalPadSize.X, InternalPadSize.Y);

            SensitiveBounds = SIRectangle.Crop(Size, _padSensitiveAreaMargins);

            // Cells split the sensitive area evenly; for example, a 300 mm wide area over 30
            // columns gives cells 10 mm wide.
            CellSpacing = new SIDistance2D(SensitiveBounds.Width / Columns, SensitiveBounds.Height / Rows);
        }
    }
}
