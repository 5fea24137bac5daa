// Stand-in for HelixToolkit.Wpf: brush helpers.
using System.Windows.Media;

namespace HelixToolkit.Wpf;

public static class BrushHelper
{
    /// <summary>
    /// A frozen copy of <paramref name="brush"/> with the given opacity (the brush itself is left unchanged).
    /// </summary>
    public static Brush ChangeOpacity(Brush brush, double opacity)
    {
        var copy = brush.Clone();
        copy.Opacity = opacity;
        copy.Freeze();
        return copy;
    }
}
