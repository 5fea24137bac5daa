using MelraLin.Collect.Core.PressurePad.Versions;
using MelraLin.Collect.Core.SensorPlate;
using MelraLin.MotionCatalyst.DomainModel.Types;

namespace MelraLin.Collect.Core.PressurePad;

/// <summary>
/// The virtual grid may join several physical pads; Rows and Columns describe the joined grid, not
/// one pad.
/// </summary>
public interface IPressurePadLayout : ISensorPlateLayout
{
    /// <summary>
    /// Pressure Pad Cell Realtive to origine Cell spacing. Origin is defined as 
    /// top left internal cell's point 
    /// </summary>
    Length2d CellSpacing { get; }

    //
    // Summary:
    //     The virtual grid column count.
    int Columns { get; }
    /// <summary>
    /// Zero if either dimension is zero.
    /// </summary>
    int CellCount => Rows * Columns;

    /// <summary>
    /// Internal Pad Column Count
    /// </summary>
    int InternalPadColumns { get; }

    /// <summary>
    /// Internal Pad Row Count
    /// </summary>
    int InternalPadRows { get; }

    /// <summary>
    /// Determine a layout type, such as SinglePad, Dual Pads and Manual.
    /// </summary>
    InternalPadLayoutType LayoutType { get; }

    //
    // Summary:
    //     The virtual grid row count.
    int Rows { get; }

    /// <summary>
    /// Bounds of the "Sensitive Area" of the sensor:
    /// ie, the area which starts at the centre of the first 
    /// pad/cell to centre of last pad/cell.
    /// </summary>
    SIRectangle SensitiveAreaRect { get; }

    /// <summary>
    /// Margins of the sensitive area from the total area.
    /// </summary>
    SIMargins SensitiveAreaMargins { get; }

    /// <summary>
    /// Used in calibration process.
    /// </summary>
    /// <returns>The bounds for each virtual cell in the grid, 
    /// referred to the total coordinate system. 
    /// <para>
    /// It is a rectanglar grid of Rows x Columns
    /// in the Bound is disctinct rectangular area of the corresponding pad sensing cell
    /// </para>
    /// </returns>
    SIRectangle[,] CalculateCellBounds();

    /// <summary>
    /// virtual grid cell bounding rectangle array
    /// </summary>
    SIRectangle[,] CellBounds { get; }
}
