// Stand-in for HelixToolkit.Wpf: a plain 3D viewport control. It hosts one Viewport3D (with a
// perspective camera until the owner sets another) whose children are the control's children;
// it has no mouse camera navigation.
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media.Media3D;

namespace HelixToolkit.Wpf;

/// <summary>
/// A control holding a <see cref="Viewport3D"/>; visuals added to <see cref="Children"/> are shown in it.
/// </summary>
[ContentProperty("Children")]
public class HelixViewport3D : ContentControl
{
    public HelixViewport3D()
    {
        Viewport = new Viewport3D
        {
            Camera = new PerspectiveCamera(new Point3D(0, 0, 10), new Vector3D(0, 0, -1), new Vector3D(0, 1, 0), 45)
        };
        Content = Viewport;
    }

    /// <summary>The hosted viewport.</summary>
    public Viewport3D Viewport { get; }

    /// <summary>The visuals of the hosted viewport.</summary>
    public Visual3DCollection Children => Viewport.Children;
}
