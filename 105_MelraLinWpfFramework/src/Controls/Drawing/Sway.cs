/*
 * Groups a circle and a path so both can be passed on together as one UIElement array.
 */
using System.Windows;
using System.Windows.Shapes;

namespace MelraLin.WpfFramework.Controls.Drawing;

public sealed class Sway
{
    public Sway()
    {
    }

    public Ellipse Circle { get; set; } = null!;
    public Path Lines { get; set; } = null!;

    public UIElement[] UIElements() => [Circle, Lines];
}
