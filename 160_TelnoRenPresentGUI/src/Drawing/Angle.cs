/*
 * Groups the WPF elements drawn for one angle (an arc path, a rich text box and a list of lines)
 * with the angle's integer value and a point, and returns them together as one array. The nested
 * Phase enum lists named steps.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Point = System.Windows.Point;
using Canvas = System.Windows.Controls.Canvas;
using Rectangle = System.Windows.Shapes.Rectangle;
using Size = System.Windows.Size;

namespace TelnoRen.Present.GUI.Drawing
{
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
        /// Lines must be set before this is called, because foreach over a null list throws. Arc
        /// and TextBox may be null.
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
            // Nulls are removed first. For example, with Arc set, TextBox null and two lines, the
            // result holds three elements with Arc first.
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
