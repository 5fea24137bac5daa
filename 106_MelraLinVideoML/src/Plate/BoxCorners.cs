/*
 * Holds the four corner points of a box; each starts as the default Point (0,0) and can be set
 * separately.
 */
using System.Drawing;

namespace MelraLin.Video.ML.Plate
{
    public sealed record BoxCorners
    {
        public Point BottomLeft { get; set; } = new Point();
        public Point BottomRight { get; set; } = new Point();
        public Point TopLeft { get; set; } = new Point();
        public Point TopRight { get; set; } = new Point();
    }
}
