namespace MelraLin.WpfFramework.Controls.Drawing;

/// <summary>
/// The tools of the drawing control (<see cref="DrawControl"/>, <see cref="DrawingController"/>):
/// shapes and lines, the measuring tools, and actions such as Clear and SaveBackground.
/// </summary>
public enum DrawingTool
{
    Cursor,
    Free,
    Ink,
    Move,
    Select,
    Line,
    ThinLine,
    DashedLine,
    DoubleEnded,
    Arrow,
    DoubleArrow,
    Circle,
    Rectangle,
    Text,
    Angle,
    AngleClear,
    Sway,
    MeasureArrow,
    MeasureCircle,
    ReferenceMeasure,
    Delete,
    Clear,
    SaveBackground,
}
