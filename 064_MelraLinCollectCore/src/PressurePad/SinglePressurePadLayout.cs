/*
 * Builds the geometry of a single pad. The constructor centers the total area on the origin, crops
 * the margins from it, and divides the cropped rectangle by the column and row counts to get one
 * cell's size. CalculateCellBounds then lays out a rows-by-columns grid of cells of that size,
 * anchored at the sensitive area's top-left corner. With only one pad, the pad counts and the
 * internal counts are the same numbers.
 */
using MelraLin.Collect.Core.PressurePad.Versions;
using MelraLin.MotionCatalyst.DomainModel.Types;

namespace MelraLin.Collect.Core.PressurePad;
public sealed class SinglePressurePadLayout : PressurePadLayout
{
    public SinglePressurePadLayout(int padRows, int padColumns, Length2d padSize, SIMargins sensitiveAreaMargins)
        : base(padRows, padColumns)
    {
        InternalPadColumns = padColumns;
        InternalPadRows = padRows;
        Rows = padRows;
        Columns = padColumns;

        this.TotalArea = padSize;
        this.SensitiveAreaMargins = sensitiveAreaMargins;

        // Centering on Length2d.Zero puts the pad's middle at the origin, so the sensitive
        // rectangle and every cell bound are in origin-centred coordinates.
        var layoutBounds = MelraLin.MotionCatalyst.DomainModel.Types.SIRectangle.FromCentered(Length2d.Zero, padSize.X, padSize.Y);

        SensitiveAreaRect = SIRectangle.Crop(layoutBounds, sensitiveAreaMargins);

        // Cell width is the sensitive width divided by columns, and cell height is the height
        // divided by rows. For example, an 810 by 460 mm sensitive area split into 32 by 32 cells
        // gives 25.3125 by 14.375 mm.
        CellSpacing = new Length2d(SensitiveAreaRect.Width / padColumns, SensitiveAreaRect.Height / padRows);
    }

    public override Length2d CellSpacing { get; }


    public override int Columns { get; }

    public override int InternalPadColumns { get; }

    public override int InternalPadRows { get; }

    public override InternalPadLayoutType LayoutType
    {
        get { return InternalPadLayoutType.SinglePad; }
    }

    public override int Rows { get; }

    public override SIRectangle SensitiveAreaRect { get; }

    public override SIMargins SensitiveAreaMargins { get; }
    public override Length2d TotalArea { get; }

    public override SIRectangle[,] CalculateCellBounds()
    {
        return CalculateCellBounds(Rows, Columns, CellSpacing, SensitiveAreaRect.TopLeft);
    }

    public static SIRectangle[,] CalculateCellBounds(int rows, int columns, Length2d cellSpacing, Length2d offset)
    {
        var cellBounds = new SIRectangle[rows, columns];
        for (int r = 0; r < rows; r++)
        {
            for (int c = 0; c < columns; c++)
            {
                var verticalPartitionPosition = new Length2d(c * cellSpacing.X, r * cellSpacing.Y);

                // Each cell is one cellSpacing in size and is moved from the offset by c spacings
                // along X and r spacings along Y.
                var cellBound = SIRectangle.FromTopLeft(offset + new Length2d(verticalPartitionPosition.X * -1, verticalPartitionPosition.Y * -1), cellSpacing.X, cellSpacing.Y);
                cellBounds[r, c] = cellBound;
            }
        }

        return cellBounds;
    }
}
