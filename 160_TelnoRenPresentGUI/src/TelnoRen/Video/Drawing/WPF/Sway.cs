/*
 * Groups an Ellipse and a Path, and UIElements returns both in that order, even if unset.
 */
using System.Windows;
using System.Windows.Shapes;

namespace TelnoRen.Video.Drawing.WPF
{
    public class Sway
    {
        public Ellipse Circle { get; set; }
        public Path Lines { get; set; }

        public Sway()
        {

        }

        public UIElement[] UIElements()
        {
            return new UIElement[] {Circle, Lines};
        }

    }
}
