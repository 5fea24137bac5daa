// Stand-in for SciChart: the 2D drawing abstraction and the render surfaces. No GPU engine is present, so the software surface is used.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SciChart.Drawing.Common
{
    public interface IPen2D
    {
        Color Color { get; }

        float StrokeThickness { get; }
    }

    public interface IBrush2D
    {
        Color Color { get; }
    }

    /// <summary>Draws onto a render surface for one pass.</summary>
    public interface IRenderContext2D
    {
        IPen2D CreatePen(Color color, bool antiAliasing, float strokeThickness, double opacity = 1, double[] strokeDashArray = null, PenLineCap strokeEndLineCap = PenLineCap.Round);

        IBrush2D CreateBrush(Color color, double opacity = 1, bool? alphaBlend = null);

        void DrawLine(IPen2D pen, Point pt1, Point pt2);

        void DrawEllipse(IPen2D strokePen, IBrush2D fillBrush, Point center, double width, double height);
    }

    /// <summary>The element a chart surface draws its series on.</summary>
    public abstract class RenderSurfaceBase : Control
    {
    }
}

namespace SciChart.Drawing.HighSpeedRasterizer
{
    /// <summary>Software render surface.</summary>
    public class HighSpeedRenderSurface : SciChart.Drawing.Common.RenderSurfaceBase
    {
    }
}

namespace SciChart.Drawing.VisualXcceleratorRasterizer
{
    /// <summary>The GPU engine: not part of the stand-in, so hardware acceleration is never reported.</summary>
    public static class VisualXcceleratorEngine
    {
        public static bool SupportsHardwareAcceleration => false;

        public static bool IsGpuBlacklisted => false;
    }

    /// <summary>GPU render surface; without the engine it is a plain surface.</summary>
    public class VisualXcceleratorRenderSurface : SciChart.Drawing.Common.RenderSurfaceBase
    {
        public bool UseAlternativeFillSource { get; set; }
    }
}
