/*
 * Labels four points by corner and derives the centre and the midpoint of each side. The centre is
 * the average of the points. Each corner is the first point lying on the matching side of the
 * centre, with the larger Y counted as bottom. Each side point is the midpoint of two adjacent
 * corners.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TelnoRen.Utilities.Geometry
{
    public readonly struct Rect2D
    {
        public MelraLin.Utils.Types.PointF TopLeftCorner { get; }
        public MelraLin.Utils.Types.PointF BottomLeftCorner { get; }
        public MelraLin.Utils.Types.PointF TopRightCorner { get; }
        public MelraLin.Utils.Types.PointF BottomRightCorner { get; }
        public MelraLin.Utils.Types.PointF Center { get; }
        public MelraLin.Utils.Types.PointF TopSide { get; }
        public MelraLin.Utils.Types.PointF LeftSide { get; }
        public MelraLin.Utils.Types.PointF RightSide { get; }
        public MelraLin.Utils.Types.PointF BottomSide { get; }

        public Rect2D(ICollection<MelraLin.Utils.Types.PointF> points)
        {
            if (points == null) throw new ArgumentNullException("points");
            // Anything other than exactly four points throws before any averaging.
            if (points.Count != 4) throw new ArgumentException("Expecting 4 points", "points");
            // Example: (0,0),(4,0),(0,2),(4,2) average to (2,1), giving bottom-left (0,2),
            // top-left (0,0) and TopSide (2,0).
            var center = new MelraLin.Utils.Types.PointF(points.Average(p => p.X), points.Average(p => p.Y));
            Center = center;

            // The tests use <= and >=, so a point level with the centre can fit two corners, and a
            // corner with no match becomes a default PointF. For the diamond
            // (1,0),(2,1),(1,2),(0,1), both top corners become (1,0).
            BottomLeftCorner = points.FirstOrDefault(p => p.X <= center.X && p.Y >= center.Y);
            BottomRightCorner = points.FirstOrDefault(p => p.X >= center.X && p.Y >= center.Y);
            TopLeftCorner = points.FirstOrDefault(p => p.X <= center.X && p.Y <= center.Y);
            TopRightCorner = points.FirstOrDefault(p => p.X >= center.X && p.Y <= center.Y);

            TopSide = new MelraLin.Utils.Types.PointF((TopLeftCorner.X + TopRightCorner.X) / 2.0f,
                (TopLeftCorner.Y + TopRightCorner.Y) / 2.0f);
            LeftSide = new MelraLin.Utils.Types.PointF((TopLeftCorner.X + BottomLeftCorner.X) / 2.0f,
                (TopLeftCorner.Y + BottomLeftCorner.Y) / 2.0f);
            RightSide = new MelraLin.Utils.Types.PointF((TopRightCorner.X + BottomRightCorner.X) / 2.0f,
                (TopRightCorner.Y + BottomRightCorner.Y) / 2.0f);
            BottomSide = new MelraLin.Utils.Types.PointF((BottomLeftCorner.X + BottomRightCorner.X) / 2.0f,
                (BottomLeftCorner.Y + BottomRightCorner.Y) / 2.0f);
        }
    }
}
