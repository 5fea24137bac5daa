/*
 * Groups an Ellipse and a Path and returns them as a two-element UIElement array, with Circle
 * first and Lines second.
 */
using System.Windows.Shapes;

namespace TelnoRen.Present.MyControls.Drawing
{
    public class Sway
    {
        public Sway()
        {
        }

        public Ellipse Circle { get; set; }

        public Path Lines { get; set; }

        public System.Windows.UIElement[] UIElements()
        {
            return (new System.Windows.UIElement[]
            {
                Circle,
                Lines
            });
        }
    }
}
