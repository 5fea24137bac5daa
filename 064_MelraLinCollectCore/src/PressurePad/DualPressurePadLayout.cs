using MelraLin.MotionCatalyst.DomainModel.Types;
using MelraLin.Collect.Core.PressurePad.Versions;
using UnitsNet;

namespace MelraLin.Collect.Core.PressurePad;

/// <summary>
/// Dual Internal Pad Layout describes measurement field:
/// INTERNAL-PAD-ROWS(X) x INTERNAL-PAD-COLUMNS(Y) x 2
/// </summary>
public sealed class DualPressurePadLayout : PressurePadLayout, IDualPressurePadLayout
{
    /// <summary>
    /// Geometry is computed once here; every property below is fixed after construction. Left pad
    /// sits at +x and right pad at -x from the origin, each offset by half a pad width plus half
    /// the gap.
    /// </summary>
    public DualPressurePadLayout(
        int internalPadRows, int internalPadColumns,
        Length2d totalArea,
        SIMargins leftPadSensitiveAreaMargins, SIMargins rightPadSensitiveAreaMargins,
        Length? gap = default
        ) : base(internalPadRows, internalPadColumns)
    {
        InternalPadRows = internalPadRows;
        InternalPadColumns = internalPadColumns;
        LeftSensitiveAreaMargins = leftPadSensitiveAreaMargins;
        RightSensitiveAreaMargins = rightPadSensitiveAreaMargins;
        SensitiveAreaMargins = SIMargins.Combine(leftPadSensitiveAreaMargins, rightPadSensitiveAreaMargins);

        var halfTotalArea = totalArea / 2;

        // Example: pad width 400 mm and gap 20 mm give xOffset 200 + 10 = 210 mm, so pad centres
        // are 420 mm apart.
        var xOffset = halfTotalArea.X + (gap ?? Length.Zero) / 2;
        LeftSensorTotalAreaRect = SIRectangle.FromCentered(new Length2d(xOffset, Length.Zero), totalArea.X, totalArea.Y);
        RightSensorTotalAreaRect = SIRectangle.FromCentered(new Length2d(-xOffset, Length.Zero), totalArea.X, totalArea.Y);

        LeftPadSensitiveAreaRect = SIRectangle.Crop(LeftSensorTotalAreaRect, leftPadSensitiveAreaMargins);
        RightPadSensitiveAreaRect = SIRectangle.Crop(RightSensorTotalAreaRect, rightPadSensitiveAreaMargins);

        Rows = internalPadRows;
        // The two pads share rows and sit side by side, so the virtual grid doubles only the
        // column count.
        Columns = 2 * internalPadColumns;

        // Total width spans both pads plus the gap; height is one pad's height. A null gap counts
        // as zero.
        TotalArea = new Length2d(2.0 * totalArea.X + (gap ?? Length.Zero), totalArea.Y);
        // Spans from the left pad's top-left to the right pad's bottom-right, so it includes the
        // gap between the sensitive areas.
        SensitiveAreaRect = SIRectangle.FromPoints(LeftPadSensitiveAreaRect.TopLeft, RightPadSensitiveAreaRect.BottomRight);


        // Spacing comes from the left pad only; the right pad is assumed to share the same cell
        // pitch even if its margins differ.
        var xSpacing = LeftPadSensitiveAreaRect.Width / internalPadColumns;
        var ySpacing = LeftPadSensitiveAreaRect.Height / internalPadRows;
        CellSpacing = new Length2d(xSpacing, ySpacing);

    }

    public override Length2d CellSpacing { get; }

    public override int Columns { get; }

    public override int InternalPadColumns { get; }

    public override int InternalPadRows { get; }

    public override InternalPadLayoutType LayoutType => InternalPadLayoutType.DualSideBySidePads;

    /// <summary>
    /// Area of the Left Pad Sensor Referred to the total coordinate system. 
    /// Used in views.
    /// </summary>
    public SIRectangle LeftSensorTotalAreaRect { get; }

    /// <summary>
    /// Area of the Left Pad Senstive Area referred to the total coordiante system.
    /// </summary>
    public SIRectangle LeftPadSensitiveAreaRect { get; }

    /// <summary>
    /// Area of the Right Pad Sensor Referred to the total coordinate system. 
    /// Used in views.
    /// </summary>
    public SIRectangle RightSensorTotalAreaRect { get; }

    /// <summary>
    /// Area of the Right Pad Senstive Area referred to the total coordiante system.
    /// </summary>
    public SIRectangle RightPadSensitiveAreaRect { get; }

    public override int Rows { get; }

    public override SIRectangle SensitiveAreaRect { get; }

    /// <summary>
    /// Uses to determine Left Area of the Sensor's Sensitive area
    /// </summary>
    public SIMargins LeftSensitiveAreaMargins { get; }

    /// <summary>
    /// Uses to determine Right Area of the Sensor's Sensitive area
    /// </summary>
    public SIMargins RightSensitiveAreaMargins { get; }

    public override SIMargins SensitiveAreaMargins { get; }
    public override Length2d TotalArea { get; }

    /// <summary>
    /// Columns below InternalPadColumns come from the left pad and the rest from the right pad,
    /// shifted back by InternalPadColumns to index that pad's own grid.
    /// </summary>
    public override SIRectangle[,] CalculateCellBounds()
    {
        var leftPadCellBounds = SinglePressurePadLayout.CalculateCellBounds(InternalPadRows, InternalPadColumns, CellSpacing, LeftPadSensitiveAreaRect.TopLeft);
        var rightPadCellBounds = SinglePressurePadLayout.CalculateCellBounds(InternalPadRows, InternalPadColumns, CellSpacing, RightPadSensitiveAreaRect.TopLeft);
        var bounds = new SIRectangle[Rows, Columns];
        for (int row = 0; row < Rows; row++)
        {
            for (int col = 0; col < Columns; col++)
            {
                if (col < InternalPadColumns)
                {
                    bounds[row, col] = leftPadCellBounds[row, col];
                }
                else
                {
                    bounds[row, col] = rightPadCellBounds[row, col - InternalPadColumns];
                }
            }
        }
        return bounds;
    }


}
