using System;
using DomainDrawingTool = MelraLin.MotionCatalyst.DomainModel.Analysis.Drawing.DrawingTool;
using WpfDrawingTool = MelraLin.WpfFramework.Controls.Drawing.DrawingTool;

namespace TelnoRen.ViewModel.Helpers
{
    /// <summary>
    /// Converts between the drawing tools the view models keep (domain model) and the tools of the
    /// WPF drawing controller. Tools with the same name map to each other; the others are listed
    /// here; a tool the other side does not have becomes its neutral tool (Cursor / None).
    /// </summary>
    public static class DrawingToolConversions
    {
        public static WpfDrawingTool ToWpfDrawingTool(this DomainDrawingTool tool) => tool switch
        {
            DomainDrawingTool.None => WpfDrawingTool.Cursor,
            DomainDrawingTool.Circle => WpfDrawingTool.Circle,
            DomainDrawingTool.Freehand => WpfDrawingTool.Free,
            DomainDrawingTool.Eraser or DomainDrawingTool.Erase => WpfDrawingTool.Delete,
            DomainDrawingTool.Panning => WpfDrawingTool.Move,
            DomainDrawingTool.LineMeasure => WpfDrawingTool.MeasureArrow,
            DomainDrawingTool.DiameterMeasure => WpfDrawingTool.MeasureCircle,
            DomainDrawingTool.VerticalArrow or DomainDrawingTool.HorizontalArrow => WpfDrawingTool.Arrow,
            DomainDrawingTool.VerticalLine or DomainDrawingTool.HorizontalLine => WpfDrawingTool.Line,
            _ => Enum.TryParse(tool.ToString(), out WpfDrawingTool same) ? same : WpfDrawingTool.Cursor
        };

        public static DomainDrawingTool ToDomainDrawingTool(this WpfDrawingTool tool) => tool switch
        {
            WpfDrawingTool.Cursor => DomainDrawingTool.None,
            WpfDrawingTool.Free or WpfDrawingTool.Ink => DomainDrawingTool.Freehand,
            WpfDrawingTool.Move => DomainDrawingTool.Panning,
            WpfDrawingTool.ThinLine or WpfDrawingTool.DashedLine or WpfDrawingTool.DoubleEnded => DomainDrawingTool.Line,
            WpfDrawingTool.DoubleArrow => DomainDrawingTool.Arrow,
            WpfDrawingTool.MeasureArrow => DomainDrawingTool.LineMeasure,
            WpfDrawingTool.MeasureCircle => DomainDrawingTool.DiameterMeasure,
            _ => Enum.TryParse(tool.ToString(), out DomainDrawingTool same) ? same : DomainDrawingTool.None
        };
    }
}
