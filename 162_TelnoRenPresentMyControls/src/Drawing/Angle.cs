using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;

namespace TelnoRen.Present.MyControls.Drawing
{
    /// <summary>
    /// One measured angle on the drawing: its value in degrees, the two lines, the arc and the
    /// label that show it, and the point where the lines meet. Phase is the state of the angle
    /// tool while an angle is being drawn.
    /// </summary>
    internal class Angle
    {
        public Angle(int a)
        {
            AngleValue = a;
        }

        public int AngleValue { get; set; }
        public List<Line> Lines { get; set; }

        public Path Arc { get; set; }
        public RichTextBox TextBox { get; set; }
        public Point Point { get; set; }

        /// <summary>
        /// Arc, TextBox and Lines may not all be set yet while the angle is being drawn. Nulls are
        /// dropped so the caller gets only real elements. Lines itself must not be null, or the
        /// loop throws.
        /// </summary>
        public UIElement[] UIElements()
        {
            var lst = new List<UIElement>();
            lst.Add(Arc);
            lst.Add(TextBox);
            foreach (var line in Lines)
                lst.Add(line);

            // Null checks are here for Debugging 
            lst.RemoveAll(el => el == null);
            return lst.ToArray();
        }

        public enum Phase
        {
            DragClick,
            ClickOne,
            Finish,
            None,
            DragClickFinish,
            Snap
        }
    }
}
