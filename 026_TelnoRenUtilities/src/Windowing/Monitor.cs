using System.Drawing;
using System.Windows.Forms;

namespace TelnoRen.Utilities.Windowing
{
    /// <summary>
    /// One display monitor: its number in the monitor list, its whole area and its work area (the area without the
    /// task bar), in screen pixels.
    /// </summary>
    public sealed class Monitor
    {
        public Monitor(Screen screen, int number)
        {
            Number = number;
            FullArea = screen.Bounds;
            WorkArea = screen.WorkingArea;
        }

        public int Number { get; }

        public Rectangle FullArea { get; }

        public Rectangle WorkArea { get; }
    }
}
