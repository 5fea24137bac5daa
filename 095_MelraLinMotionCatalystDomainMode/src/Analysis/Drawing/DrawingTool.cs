/*
 * Drawing and measuring tools, numbered 0 to 22 in declaration order from None; Curve, Ellipse and
 * Distance share the values of existing tools.
 */
namespace MelraLin.MotionCatalyst.DomainModel.Analysis.Drawing
{
    public enum DrawingTool
    {
        None,
        Circle,
        Rectangle,
        Line,
        Arrow,
        Freehand,
        Select,
        Eraser,
        Clear,
        Delete,
        Text,
        Angle,
        Sway,
        MarchingAnts,
        Panning,
        VerticalLine,
        HorizontalLine,
        VerticalArrow,
        HorizontalArrow,
        Zoom,
        LineMeasure,
        ReferenceMeasure,
        DiameterMeasure,
        // Names the present tool views use: aliases, then new tools.
        Curve = Freehand,
        Ellipse = Circle,
        Distance = LineMeasure,
        /// <summary>
        /// Erase takes 23, one past DiameterMeasure (22), so it is a tool of its own and not an
        /// alias of Eraser (7).
        /// </summary>
        Erase = 23,
        VelocityMeasure = 24,
        TimeMeasure = 25,
    }
}
