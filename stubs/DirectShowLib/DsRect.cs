// Stand-in for DirectShowLib (COM interop for DirectShow): making a DirectShow rectangle from a
// System.Drawing rectangle.
using System.Drawing;

namespace DirectShowLib
{
    public partial struct DsRect
    {
        public DsRect(Rectangle rectangle)
        {
            left = rectangle.Left;
            top = rectangle.Top;
            right = rectangle.Right;
            bottom = rectangle.Bottom;
        }
    }
}
