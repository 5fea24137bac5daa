/*
 * Copies X and Y from the library's own Point into a System.Drawing.Point for APIs that expect
 * that type.
 */
using System.Drawing;
using JetBrains.Annotations;
using MelraLin.Utils.Types;

namespace MelraLin.Utils.NetFx.Extensions
{
    public static class PointExtensions
    {
        public static System.Drawing.Point ToDrawingPoint(this MelraLin.Utils.Types.Point point)
        {
            return new System.Drawing.Point(point.X, point.Y);
        }
    }
}
