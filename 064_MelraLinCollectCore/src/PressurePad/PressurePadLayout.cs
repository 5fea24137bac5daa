using MelraLin.Collect.Core.PressurePad.Versions;
using MelraLin.MotionCatalyst.DomainModel.Types;

namespace MelraLin.Collect.Core.PressurePad;

/// <summary>
/// Base of the pressure pad layouts; the cell bounds are calculated once, on first use.
/// </summary>
public abstract class PressurePadLayout : IPressurePadLayout
{
    private SIRectangle[,] _cellBounds;

    /// <summary>
    /// The subclasses pass the grid size of the joined grid; they expose it through their own
    /// Rows and Columns.
    /// </summary>
    protected PressurePadLayout(int rows, int columns)
    {
    }

    public abstract Length2d CellSpacing { get; }
    public abstract int Columns { get; }
    public abstract int InternalPadColumns { get; }
    public abstract int InternalPadRows { get; }
    public abstract InternalPadLayoutType LayoutType { get; }
    public abstract int Rows { get; }
    public abstract SIRectangle SensitiveAreaRect { get; }
    public abstract SIMargins SensitiveAreaMargins { get; }
    public abstract Length2d TotalArea { get; }

    public abstract SIRectangle[,] CalculateCellBounds();

    public SIRectangle[,] CellBounds => _cellBounds ??= CalculateCellBounds();
}
