// Stand-in for HelixToolkit.Wpf: finds the Viewport3D a 3D visual is shown in.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace HelixToolkit.Wpf;

/// <summary>
/// Helpers for 3D visuals.
/// </summary>
public static class Visual3DHelper
{
    /// <summary>
    /// The viewport the visual (or one of its ancestors) is a child of; null when it is in none.
    /// </summary>
    public static Viewport3D GetViewport(this Visual3D visual)
    {
        DependencyObject current = visual;
        while (current != null)
        {
            if (current is Viewport3DVisual viewportVisual)
            {
                return VisualTreeHelper.GetParent(viewportVisual) as Viewport3D;
            }
            current = VisualTreeHelper.GetParent(current);
        }
        return null;
    }

    /// <summary>
    /// The viewport the visual is shown in (as <see cref="GetViewport"/>); null when it is in none.
    /// </summary>
    public static Viewport3D GetViewport3D(Visual3D visual)
    {
        return GetViewport(visual);
    }

    /// <summary>
    /// Whether the visual is shown in a viewport.
    /// </summary>
    public static bool IsAttachedToViewport3D(this Visual3D visual)
    {
        return GetViewport(visual) != null;
    }
}
