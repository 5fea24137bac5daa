using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Shapes;

namespace MelraLin.WpfFramework.Controls.Drawing;

/// <summary>
/// Pure geometry utilities for the angle-annotation workflow in the drawing canvas.
/// Computes intersection angles, arc placement, and proximity checks between lines.
/// All methods are static; this class holds no state.
/// </summary>
static class AngleHelper
{
    /// <summary>Hit-test radius, in pixels, used when checking whether a point sits on a line endpoint.</summary>
    public const int POINT_RADIUS = 20;

    /// <summary>
    /// Only points strictly closer than POINT_RADIUS count as a mount. (0,0) and (12,16) are
    /// exactly 20 apart and do not match.
    /// </summary>
    private static bool IsInMount(Point a, Point b)
    {
        var xDiff = ((a.X - b.X) * (a.X - b.X));
        var yDiff = ((a.Y - b.Y) * (a.Y - b.Y));
        if (Math.Sqrt(xDiff+yDiff) < POINT_RADIUS)
        {
            return true;
        }

        return false;
    }
    
    /// <summary>
    /// Returns <c>true</c> if the two points are identical.
    /// </summary>
    /// <param name="a">First point.</param>
    /// <param name="b">Second point.</param>
    public static bool IsInExactMount(Point a, Point b)
    {
        // This is an exact double comparison. The callers shown pass points already truncated to
        // whole pixels, so sub-pixel differences are gone before it runs.
        if (a.X == b.X && a.Y == b.Y)
        {
            return true;
        }

        return false;
    }
    
    /// <summary>
    /// Returns the Euclidean length of a <see cref="Line"/>.
    /// </summary>
    public static double LineLength(Line l1)
    {
        if (l1 != null)
        {
            double xDiff = Math.Abs(l1.X1 - l1.X2);
            double yDiff = Math.Abs(l1.Y1 - l1.Y2);
            return Math.Sqrt(xDiff * xDiff + yDiff * yDiff);
        }

        return 0;
    }

    /// <summary>
    /// Returns the Euclidean length of an <see cref="ArrowLine"/>.
    /// </summary>
    public static double LineLength(ArrowLine l1)
    {
        if (l1 != null)
        {
            double xDiff = Math.Abs(l1.X1 - l1.X2);
            double yDiff = Math.Abs(l1.Y1 - l1.Y2);
            return Math.Sqrt(xDiff * xDiff + yDiff * yDiff);
        }

        return 0;
    }

    /// <summary>
    /// Finds the shared mounting endpoint where two lines connect.
    /// Checks all four endpoint pairs (start1/start2, start1/end2, end1/start2, end1/end2)
    /// using the <see cref="POINT_RADIUS"/> hit-test radius.
    /// </summary>
    /// <param name="a">First line.</param>
    /// <param name="b">Second line.</param>
    /// <returns>The shared <see cref="Point"/>, or {0,0} if no mount point is found.</returns>
    public static Point MountPoint(Line a, Line b)
    {
        // Coordinates are truncated to whole pixels before the radius test. The pairs are tried in
        // a fixed order and the returned point always comes from line a, so the vertex sits on a's
        // endpoint even when b's lies up to 20 px away.
        var a1 = new Point((int) a.X1, (int) a.Y1);
        var a2 = new Point((int) a.X2, (int) a.Y2);
        var b1 = new Point((int) b.X1, (int) b.Y1);
        var b2 = new Point((int) b.X2, (int) b.Y2);

        if(IsInMount(a1,b1))
            return a1;
        if (IsInMount(a1, b2))
            return a1;
        if (IsInMount(a2, b1))
            return a2;
        if (IsInMount(a2, b2))
            return a2;
        
        return new Point(0,0);
    }

    /// <summary>
    /// Computes the angle in degrees subtended by lines <paramref name="l1"/> and
    /// <paramref name="l2"/> at the vertex <paramref name="p"/> using the dot-product formula:
    /// <c>θ = acos[(d1 · d2) / (|d1| * |d2|)]</c>.
    /// </summary>
    /// <param name="p">Vertex point determining the far endpoints of each direction vector.</param>
    /// <param name="l1">First line (direction vector d1).</param>
    /// <param name="l2">Second line (direction vector d2).</param>
    /// <returns>Angle in degrees [0, 180], or 0 if either line has zero length.</returns>
    public static int CalculateIntersectionAngle(Point p, Line l1, Line l2)
    {
        var mountPoint = new Point((int)p.X, (int)p.Y);

        // The far end is whichever endpoint does not equal the truncated vertex. When the first
        // endpoint differs from the vertex it is used, even if the second differs too.
        var line1Preb = new Point((int) l1.X1, (int) l1.Y1).Equals(mountPoint) ? new Point((int) l1.X2, (int) l1.Y2) : new Point((int) l1.X1, (int) l1.Y1);
        var line2Preb = new Point((int)l2.X1, (int)l2.Y1).Equals(mountPoint) ? new Point((int)l2.X2, (int)l2.Y2) : new Point((int)l2.X1, (int)l2.Y1);
        
        var X1 = line1Preb.X;
        var X1_0 = mountPoint.X;
        var X1_1 = line2Preb.X;
        
        var Y1 = line1Preb.Y;
        var Y1_1 = mountPoint.Y;
        var Y1_0 = line2Preb.Y;
        
        var X2 = mountPoint.X;
        
        var Y2 = mountPoint.Y;
        
        // Both vectors run from a far end toward the vertex, and reversing both leaves the angle
        // unchanged. Example: far ends (10,0) and (0,10) with vertex (0,0) give (-10,0) and
        // (0,-10), dot product 0, so 90 degrees.
        double len1 = X1_0 - X1;
        double len2 = Y1_1 - Y1;
        double len3 = X2 - X1_1;
        double len4 = Y2 - Y1_0;
        
        double Line1 = (len1 * len3) + (len2 * len4);

        var result = (Math.Sqrt(len1 * len1+len2*len2) * Math.Sqrt(len3 * len3 + len4 * len4));

        // A zero product means a far end coincides with the vertex; returning here avoids dividing
        // by zero.
        if (result == 0)
        {
            return 0;
        }
        
        var prob = Line1 / result;

        if (prob >= 1)
        {
            return 0;
        }
        prob = Math.Acos(prob);
        prob =  prob * 180 / Math.PI;
        
        // The cast truncates, so 59.9 degrees is reported as 59.
        return (int) prob;
    }

    /// <summary>
    /// Computes the intersection angle at <paramref name="p"/>. When the two lines share an
    /// exact endpoint, the lines are used as they are; otherwise each line is replaced by a line
    /// from its endpoint furthest from <paramref name="p"/> to <paramref name="p"/>.
    /// </summary>
    public static int CalculateSmartIntersectionAngle(Point p, Line l1, Line l2)
    {
        var point = new Point((int)p.X, (int)p.Y);

        var ol1 = new Point((int) l1.X1, (int) l1.Y1);
        var ol2 = new Point((int) l2.X1, (int) l2.Y1);
        var lo1 = new Point((int) l1.X2, (int) l1.Y2);
        var lo2 = new Point((int) l2.X2, (int) l2.Y2);

        var f1 = IsInExactMount(ol1, ol2);
        var f2 = IsInExactMount(ol1, lo2);
        var f3 = IsInExactMount(lo1, ol2);
        var f4 = IsInExactMount(lo1, lo2);
        
        // Distances from p to every endpoint pick each line's far end, and the substitute lines
        // below run from that far end to p.
        var l1p1d = PointLength(point,ol1);
        var l1p2d = PointLength(point,lo1);
        var l1List = new List<double>();
        l1List.Add(l1p1d);
        l1List.Add(l1p2d);

        var l2p1d = PointLength(point, ol2);
        var l2p2d = PointLength(point, lo2);
        var l2List = new List<double>();
        l2List.Add(l2p1d);
        l2List.Add(l2p2d);

        var p2List = new List<Point>{ol1,lo1};
        var p1List = new List<Point>{ol2,lo2};
        
        // p1Longest comes from l2 and p2Longest from l1, because the lists are paired that way.
        // Example: l1 (0,0)-(10,0), l2 (5,-5)-(5,5), p (5,0). Both pairs of distances tie at 5, so
        // the first endpoint wins, giving far ends (0,0) and (5,-5) and an angle of 90.
        var p1Longest = LastBiggest(l2List,p1List);
        var p2Longest = LastBiggest(l1List,p2List);

        var l1c = new Line { X1 = p2Longest.X, Y1 = p2Longest.Y, X2 = point.X, Y2 = point.Y };
        var l2c = new Line { X1 = p1Longest.X, Y1 = p1Longest.Y, X2 = point.X, Y2 = point.Y };

        // An exact shared endpoint means the lines already meet at a corner, so the original lines
        // are measured and the substitutes go unused.
        if (f1 || f2 || f3 || f4)
        {
            return CalculateIntersectionAngle(p, l1, l2);
        }


        return CalculateIntersectionAngle(p, l1c, l2c);
    }

    /// <summary>
    /// Returns the straight-line distance between two points.
    /// </summary>
    /// <param name="p1">First point.</param>
    /// <param name="p2">Second point.</param>
    /// <returns>Euclidean distance in pixels.</returns>
    public static double PointLength(Point p1, Point p2)
    {
        var xDiff = Math.Abs(p1.X - p2.X);
        var yDiff = Math.Abs(p1.Y - p2.Y);
        
        return Math.Sqrt(xDiff * xDiff + yDiff * yDiff);
    }

    /// <summary>
    /// Returns the point in <paramref name="points"/> whose distance entry is the greatest.
    /// </summary>
    /// <param name="length">Distances of each candidate point from the vertex.</param>
    /// <param name="points">Candidate points corresponding to each distance entry.</param>
    /// <returns>The <see cref="Point"/> with the greatest distance.</returns>
    public static Point LastBiggest(List<double> length, List<Point> points)
    {
       // Starting at negative infinity and comparing with strict > means ties keep the earliest
       // index. An empty length list returns points[0], and points must hold at least as many
       // entries as length.
       double master = double.NegativeInfinity;
        var p = 0;
        for (int i = 0; i < length.Count; i++)
        {
            if (length[i] > master)
            {
                master = length[i];
                p = i;
            }
        }

        return points[p];
    }

    /// <summary>
    /// Computes the anchor point for the angle label: shifted up when both lines run below
    /// the vertex, or shifted left when both lines run to its right. Returns the raw
    /// <paramref name="point"/> otherwise, or when it lies near the top or left edge.
    /// </summary>
    /// <param name="l1">First line of the intersecting pair.</param>
    /// <param name="l2">Second line of the intersecting pair.</param>
    /// <param name="point">The mount/vertex point whose position defines the offset origin.</param>
    /// <returns>Adjusted label anchor point.</returns>
    public static Point AnglePoint(Line l1, Line l2,Point point)
    {
        var point1 = new Point((int) point.X,(int)point.Y);
        var l1Prob = new Point((int) l1.X1, (int) l1.Y1).Equals(point1) ? new Point((int)l1.X2, (int)l1.Y2) : new Point((int) l1.X1, (int) l1.Y1);
        var l2Prob = new Point((int) l2.X1, (int) l2.Y1).Equals(point1) ? new Point((int)l2.X2, (int)l2.Y2) :  new Point((int) l2.X1, (int) l2.Y1);
        
        // A vertex within POINT_RADIUS of the top or left edge is returned unchanged. The downward
        // test runs first, so when both lines run down and to the right, the label moves up.
        if (point.X > POINT_RADIUS && point1.Y > POINT_RADIUS)
        {
            // In WPF, Y grows downward, so a larger Y means the far end lies below the vertex. The
            // label moves 15 px up to clear both lines.
            if(l1Prob.Y > point1.Y && l2Prob.Y > point1.Y)
                return new Point(point.X,point.Y-15);
            if(l1Prob.X > point1.X && l2Prob.X > point1.X)
                return new Point(point.X-15,point.Y);
            
        }

        return point;
    }
    
    /// <summary>
    /// Returns <paramref name="p2"/> when its geometry area is larger than that of
    /// <paramref name="p1"/>; otherwise returns <paramref name="p1"/>.
    /// </summary>
    /// <param name="p1">First candidate arc path.</param>
    /// <param name="p2">Second candidate arc path.</param>
    /// <returns>The <see cref="Path"/> with the larger geometry area.</returns>
    public static Path ShortestPath(Path p1, Path p2)
    {
        var a1Prob = p1.Data.GetArea();
        var a2Prob = p2.Data.GetArea();
        // Equal areas return p1.
        if (a1Prob < a2Prob)
        {
            return p2;
        }

        return p1;
    }
}
