/*
 * Draws the tool strip icons in code rather than loading them from files. Each property builds its
 * bitmap through make on its first get and caches it in a static field, so every later get returns
 * the same Bitmap instance. make hands a 2-pixel black pen and a magenta-cleared canvas to a Paint
 * delegate, and arrow and turn draw with clones of that pen so their arrowheads stay off it.
 */
using System.Drawing;
using System.Drawing.Drawing2D;

namespace MeXCore.Properties
{
    /// <summary>
    /// Tool strip images, 16 x 16 on a magenta background (the strip's transparent colour), drawn
    /// once on first use.
    /// </summary>
    internal static class Resources
    {
        /// <summary>
        /// Each cache is null until its property is first read.
        /// </summary>
        private static Bitmap sessionSettings, zoomIn, zoomOut, flipHorizontal, flipVertical, fitToScreen, rotateCCW, rotateCW;

        private delegate void Paint(Graphics g, Pen pen);

        private static Bitmap make(Paint paint)
        {
            Bitmap b = new Bitmap(16, 16);
            using (Graphics g = Graphics.FromImage(b))
            using (Pen pen = new Pen(Color.Black, 2))
            {
                g.Clear(Color.Magenta);
                paint(g, pen);
            }
            return b;
        }

        private static void arrow(Graphics g, Pen pen, int x1, int y1, int x2, int y2)
        {
            // A clone keeps these caps off the pen make passed in, which other lines of the same
            // icon may still use.
            using (Pen p = (Pen)pen.Clone())
            {
                p.StartCap = LineCap.ArrowAnchor;
                p.EndCap = LineCap.ArrowAnchor;
                g.DrawLine(p, x1, y1, x2, y2);
            }
        }

        private static void turn(Graphics g, Pen pen, bool clockwise)
        {
            using (Pen p = (Pen)pen.Clone())
            {
                p.EndCap = LineCap.ArrowAnchor;
                // The arc lies on a circle of radius 5 around (8, 8), with angles measured
                // clockwise from the right. Clockwise starts at 180 (left) and sweeps 270 to 90
                // (bottom); counter-clockwise starts at 0 (right) and sweeps -270, also ending at
                // the bottom, where the arrowhead goes.
                g.DrawArc(p, 3, 3, 10, 10, clockwise ? 180 : 0, clockwise ? 270 : -270);
            }
        }

        internal static Bitmap sessionSettingsButton_Image
        {
            get
            {
                // ?? returns the cached bitmap; otherwise the assignment in parentheses stores the
                // new one and yields it.
                return sessionSettings ?? (sessionSettings = make(delegate(Graphics g, Pen p)
                {
                    g.DrawLine(p, 2, 4, 14, 4);
                    g.DrawLine(p, 2, 8, 14, 8);
                    g.DrawLine(p, 2, 12, 14, 12);
                }));
            }
        }

        internal static Bitmap zoomInButton_Image
        {
            get
            {
                return zoomIn ?? (zoomIn = make(delegate(Graphics g, Pen p)
                {
                    g.DrawLine(p, 3, 8, 13, 8);
                    g.DrawLine(p, 8, 3, 8, 13);
                }));
            }
        }

        internal static Bitmap zoomOutButton_Image
        {
            get
            {
                return zoomOut ?? (zoomOut = make(delegate(Graphics g, Pen p) { g.DrawLine(p, 3, 8, 13, 8); }));
            }
        }

        internal static Bitmap flipHorizontalButton_Image
        {
            get
            {
                return flipHorizontal ?? (flipHorizontal = make(delegate(Graphics g, Pen p) { arrow(g, p, 2, 8, 14, 8); }));
            }
        }

        internal static Bitmap flipVerticalButton_Image
        {
            get
            {
                return flipVertical ?? (flipVertical = make(delegate(Graphics g, Pen p) { arrow(g, p, 8, 2, 8, 14); }));
            }
        }

        internal static Bitmap fitToScreenButton_Image
        {
            get
            {
                return fitToScreen ?? (fitToScreen = make(delegate(Graphics g, Pen p) { g.DrawRectangle(p, 2, 2, 12, 12); }));
            }
        }

        internal static Bitmap rotateCCWButton_Image
        {
            get
            {
                return rotateCCW ?? (rotateCCW = make(delegate(Graphics g, Pen p) { turn(g, p, false); }));
            }
        }

        internal static Bitmap rotateCWButton_Image
        {
            get
            {
                return rotateCW ?? (rotateCW = make(delegate(Graphics g, Pen p) { turn(g, p, true); }));
            }
        }
    }
}
