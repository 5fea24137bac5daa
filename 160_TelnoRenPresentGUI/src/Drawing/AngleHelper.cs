/*
 * Geometry helpers that measure angles between drawn line segments and decide when endpoints
 * touch. Two points count as mounted when they are less than POINT_RADIUS pixels apart, measured
 * after truncating their coordinates to integer System.Drawing.Point values. The angle methods
 * choose a vertex, either a shared endpoint or a given intersection point, and take the other
 * endpoint of each line. They then return the arccos of the normalised dot product of the two
 * vectors in whole degrees, from 0 to 180, or 0 when either vector has zero length. The class
 * holds no state beyond the constant, and MountPoint(Line, Point) is the only method that changes
 * a line.
 */
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Shapes;
using TelnoRen.Model.Persistence;
using Point = System.Drawing.Point;

namespace TelnoRen.Present.GUI.Drawing
{
    internal class AngleHelper
    {
        /// <summary>
        /// Snap distance in pixels: points count as mounted only when strictly closer than this.
        /// AnglePoint also uses it as a margin and offset.
        /// </summary>
        public const int POINT_RADIUS = 20;

        #region Snap Functions
        #region Angle between Plane Size

        /// <summary>
        /// Checks whether two lines are in mount or not.
        /// </summary>
        /// <param name="l1">Line 1</param>
        /// <param name="l2">Line 2</param>
        /// <returns>True or False.</returns>
        public bool IsInMount(Line l1, Line l2)
        {
            // Null lines, or a line compared with itself, never count as mounted.
            if (l1 == null || l2 == null)
                return false;
            if (l1.Equals(l2))
                return false;
            // Tries the four endpoint pairings and stops at the first match. Coordinates are
            // truncated first, so 3.9 counts as 3.
            if (IsInMount(new Point((int)l1.X1, (int)l1.Y1), new Point((int)l2.X1, (int)l2.Y1)) == true)
                return true;
            if (IsInMount(new Point((int)l1.X1, (int)l1.Y1), new Point((int)l2.X2, (int)l2.Y2)) == true)
                return true;
            if (IsInMount(new Point((int)l1.X2, (int)l1.Y2), new Point((int)l2.X1, (int)l2.Y1)) == true)
                return true;
            if (IsInMount(new Point((int)l1.X2, (int)l1.Y2), new Point((int)l2.X2, (int)l2.Y2)) == true)
                return true;
            return false;
        }

        /// <summary>
        /// True when (x, y) lies within POINT_RADIUS of either endpoint. For example, endpoint
        /// (100,100) and point (110,115) are about 18.03 apart, which is under 20, so the result is
        /// true.
        /// </summary>
        public bool IsInMount(Line l1, double x, double y)
        {
            // first line end points.
            Point a = new Point((int)l1.X1, (int)l1.Y1);
            Point b = new Point((int)l1.X2, (int)l1.Y2);
            // array last point.
            Point c = new Point((int)x, (int)y);
            if (IsInMount(c, a) == true)
                return true;
            if (IsInMount(c, b) == true)
                return true;
            return false;
        }

        /// <summary>
        /// Same test as the Line overload, using StartPoint and EndPoint.
        /// </summary>
        public bool IsInMount(AngleLine l1, double x, double y)
        {
            // first line end points.
            Point a = new Point((int)l1.StartPoint.X, (int)l1.StartPoint.Y), b = new Point((int)l1.EndPoint.X, (int)l1.EndPoint.Y);
            // array last point.
            Point c = new Point((int)x, (int)y);
            if (IsInMount(c, a) == true)
                return true;
            if (IsInMount(c, b) == true)
                return true;
            return false;
        }

        /// <summary>
        /// Euclidean distance on integer coordinates. The comparison is strict, so (0,0) and
        /// (12,16), which are exactly 20 apart, are not mounted.
        /// </summary>
        private static bool IsInMount(Point a, Point b)
        {
            int asquare = (a.X - b.X) * (a.X - b.X);
            int bsquare = (a.Y - b.Y) * (a.Y - b.Y);
            double dist = Math.Sqrt(asquare + bsquare);
            if (dist < POINT_RADIUS)
                return true;
            return false;
        }

        /// <summary>
        /// Calculates the angle between two lines.
        /// </summary>
        /// <param name="l1">Line 1</param>
        /// <param name="l2">Line 2</param>
        /// <returns>returns angle</returns>
        public int CalculateAngle(Line l1, Line l2)
        {
            // Line 1 end points.
            Point a = MountPoint(l1, l2),
                    b = new Point((int)l1.X1, (int)l1.Y1).Equals(a) ? new Point((int)l1.X2, (int)l1.Y2) : new Point((int)l1.X1, (int)l1.Y1),
                    c = IsInMount(new Point((int)l2.X1, (int)l2.Y1), a) ? new Point((int)l2.X2, (int)l2.Y2) : new Point((int)l2.X1, (int)l2.Y1);

            // vector 1
            double a1 = b.X;
            // a is the shared endpoint from MountPoint. b is l1's other endpoint, chosen by exact
            // equality with a. c is l2's endpoint that is not within POINT_RADIUS of a. (aa, ba)
            // and (ca, da) are the vectors from b and from c toward a.
            double a2 = a.X;
            double aa = a2 - a1;

            double b1 = b.Y;
            double b2 = a.Y;
            double ba = b2 - b1;

            // vector 2
            double c1 = c.X;
            double c2 = a.X;
            double ca = c2 - c1;

            double d1 = c.Y;
            double d2 = a.Y;
            double da = d2 - d1;

            if (Math.Sqrt(aa * aa + ba * ba) * Math.Sqrt(ca * ca + da * da) != 0)
            {
                // This is the cosine: the dot product over the product of the lengths. For
                // a=(0,0), b=(-10,0) and c=(0,-10), the vectors are (10,0) and (0,10), the dot
                // product is 0, and acos gives π/2, which is 90 degrees.
                double area = (aa * ca + ba * da) / (Math.Sqrt(aa * aa + ba * ba) * Math.Sqrt(ca * ca + da * da));

                // Rounding can push the cosine of parallel vectors to 1 or just above it, where
                // Acos would give NaN, so 0 is returned directly.
                if (area >= 1)
                    return 0;

                area = Math.Acos(area);

                area = area * 180 / Math.PI;
                // The cast truncates, so 89.9 degrees becomes 89.
                return (int)area;
            }
            return 0;
        }

        /// <summary>
        /// Moves whichever endpoint of l is closer to p by Manhattan distance onto p, changes the
        /// line passed in, and returns it. A tie moves the second endpoint. For l from (0,0) to
        /// (50,50) and p=(48,45), d1=93 and d2=7, so X2 and Y2 become (48,45).
        /// </summary>
        public Line MountPoint(Line l, Point p)
        {
            double dist1 = Math.Abs(l.X1 - p.X);
            double dist2 = Math.Abs(l.X2 - p.X);
            double dist3 = Math.Abs(l.Y1 - p.Y);
            double dist4 = Math.Abs(l.Y2 - p.Y);

            double d1 = dist1 + dist3;
            double d2 = dist2 + dist4;
            if (d1 < d2)
            {
                l.X1 = p.X;
                l.Y1 = p.Y;
            }
            else
            {
                l.X2 = p.X;
                l.Y2 = p.Y;
            }

            return l;
        }

        /// <summary>
        /// Exact double equality of any endpoint pair, with no POINT_RADIUS tolerance, unlike
        /// IsInMount.
        /// </summary>
        public bool IsInExactMount(Line l1, Line l2)
        {
            if (l1.X1 == l2.X1 && l1.Y1 == l2.Y1)
                return true;
            if (l1.X1 == l2.X2 && l1.Y1 == l2.Y2)
                return true;
            if (l1.X2 == l2.X1 && l1.Y2 == l2.Y1)
                return true;
            if (l1.X2 == l2.X2 && l1.Y2 == l2.Y2)
                return true;
            return false;
        }

        public bool IsInExactMount(Point a, Point b)
        {
            if (a.X == b.X && a.Y == b.Y)
                return true;
            return false;
        }

        /// <summary>
        /// Exact-match counterpart for AngleLine endpoints.
        /// </summary>
        public bool IsInExactMount(AngleLine l1, AngleLine l2)
        {
            if (l1.StartPoint.X == l2.StartPoint.X && l1.StartPoint.Y == l2.StartPoint.Y)
                return true;
            if (l1.StartPoint.X == l2.EndPoint.X && l1.StartPoint.Y == l2.EndPoint.Y)
                return true;
            if (l1.EndPoint.X == l2.StartPoint.X && l1.EndPoint.Y == l2.StartPoint.Y)
                return true;
            if (l1.EndPoint.X == l2.EndPoint.X && l1.EndPoint.Y == l2.EndPoint.Y)
                return true;
            return false;
        }

        /// <summary>
        /// Euclidean length; a null line gives 0. For example, (0,0) to (3,4) gives 5.
        /// </summary>
        public double LineLength(Line l1)
        {
            if (l1 != null)
            {
                // line end points.
                double xdis = Math.Abs(l1.X1 - l1.X2);
                double ydis = Math.Abs(l1.Y1 - l1.Y2);
                double length = xdis * xdis + ydis * ydis;
                double dist = Math.Sqrt(length);
                return dist;
            }
            return 0;
        }

        public double LineLength(AngleLine l1)
        {
            if (l1 != null)
            {
                // line end points.
                double xdis = Math.Abs(l1.StartPoint.X - l1.EndPoint.X);
                double ydis = Math.Abs(l1.StartPoint.Y - l1.EndPoint.Y);
                double length = xdis * xdis + ydis * ydis;
                double dist = Math.Sqrt(length);
                return dist;
            }
            return 0;
        }

        /// <summary>
        /// Returns the mount point of the two lines.
        /// </summary>
        /// <param name="a">line 1</param>
        /// <param name="b">line 2</param>
        /// <returns>mount point</returns>
        public Point MountPoint(Line a, Line b)
        {
            // line a end points.
            Point a1 = new Point((int)a.X1, (int)a.Y1),
                    a2 = new Point((int)a.X2, (int)a.Y2),

            // line b end points.
                   b1 = new Point((int)b.X1, (int)b.Y1),
                   b2 = new Point((int)b.X2, (int)b.Y2);

            // The pairings are checked in the order a1-b1, a1-b2, a2-b1, a2-b2, and line a's point
            // from the first close pair is returned, never line b's. When no pair is within
            // POINT_RADIUS, (0,0) is returned.
            if (IsInMount(a1, b1) == true)
                return a1;
            if (IsInMount(a1, b2) == true)
                return a1;
            if (IsInMount(a2, b1) == true)
                return a2;
            if (IsInMount(a2, b2) == true)
                return a2;

            return new Point(0, 0);
        }

        /// <summary>
        /// Returns the Mount Point of a straight Line and a Free Hand Line.
        /// </summary>
        /// <param name="a">Straight Line</param>
        /// <param name="p">FreeHand Line Points</param>
        /// <returns></returns>
        public Point GetMountPoint(Line a, Point p)
        {
            // line end points.
            if (IsInMount(new Point((int)a.X1, (int)a.Y1), p) == true)
                return new Point((int)a.X1, (int)a.Y1);
            // Checks the first endpoint, then the second, and returns the first one within
            // POINT_RADIUS of p, or (0,0) when neither is.
            if (IsInMount(new Point((int)a.X2, (int)a.Y2), p) == true)
                return new Point((int)a.X2, (int)a.Y2);
            return new Point(0, 0);
        }

        /// <summary>
        /// Returns the Mount Point of a straight Line and a Free Hand Line.
        /// </summary>
        /// <param name="a">Straight Line</param>
        /// <param name="p">FreeHand Line Points</param>
        /// <returns></returns>
        public Point GetMountPoint(AngleLine a, Point p)
        {
            // line end points.
            if (IsInMount(new Point((int)a.StartPoint.X, (int)a.StartPoint.Y), p) == true)
                return new Point((int)a.StartPoint.X, (int)a.StartPoint.Y);
            if (IsInMount(new Point((int)a.EndPoint.X, (int)a.EndPoint.Y), p) == true)
                return new Point((int)a.EndPoint.X, (int)a.EndPoint.Y);
            return new Point(0, 0);
        }

        #endregion
        #region Angle Between Movie Size
        /// <summary>
        /// Returns the angle between the two lines assuming the intersection point(p).
        /// </summary>
        /// <param name="p">intersection point.</param>
        /// <param name="l1">Line 1</param>
        /// <param name="l2">Line 2</param>
        /// <returns>return angle.</returns>
        public int CalculateIntersectionAngle(System.Windows.Point p, Line l1, Line l2)
        {
            // Intersecetion point at l1,l2.
            Point a = new Point((int)p.X, (int)p.Y),

            // line 1 end points.
                 b = new Point((int)l1.X1, (int)l1.Y1).Equals(a) ? new Point((int)l1.X2, (int)l1.Y2) : new Point((int)l1.X1, (int)l1.Y1),

            // line 2 end points.
                 c = new Point((int)l2.X1, (int)l2.Y1).Equals(a) ? new Point((int)l2.X2, (int)l2.Y2) : new Point((int)l2.X1, (int)l2.Y1);

            // vector 1
            double a1 = b.X;
            // Unlike CalculateAngle, the vertex here is p truncated to int, and each line's far
            // endpoint is chosen by exact equality with that vertex. If l1's start does not equal
            // p exactly, the start is used even when it lies near p.
            double a2 = a.X;
            double aa = a2 - a1;

            double b1 = b.Y;
            double b2 = a.Y;
            double ba = b2 - b1;

            // vector 2
            double c1 = c.X;
            double c2 = a.X;
            double ca = c2 - c1;

            double d1 = c.Y;
            double d2 = a.Y;
            double da = d2 - d1;


            if (Math.Sqrt(aa * aa + ba * ba) * Math.Sqrt(ca * ca + da * da) != 0)
            {
                double area = (aa * ca + ba * da) / (Math.Sqrt(aa * aa + ba * ba) * Math.Sqrt(ca * ca + da * da));

                if (area >= 1)
                    return 0;

                area = Math.Acos(area);

                area = area * 180 / Math.PI;
                return (int)area;
            }
            return 0;
        }

        /// <summary>
        /// Takes its vertex from MountPoint(l1, l2) and repeats the vector and arccos steps of
        /// CalculateAngle, so it also returns whole degrees from 0 to 180.
        /// </summary>
        public int Calculate360IntersectionAngle(System.Windows.Point p, Line l1, Line l2)
        {
            // Mount point of l1,l2
            Point a = MountPoint(l1, l2),

            // non-mounted line's one end point;
                 b = new Point((int)l1.X1, (int)l1.Y1).Equals(a) ? new Point((int)l1.X2, (int)l1.Y2) : new Point((int)l1.X1, (int)l1.Y1),

            // non-mounted line's one end point;
                 c = IsInMount(new Point((int)l2.X1, (int)l2.Y1), a) ? new Point((int)l2.X2, (int)l2.Y2) : new Point((int)l2.X1, (int)l2.Y1);

            // vector 1
            double a1 = b.X;
            double a2 = a.X;
            double aa = a2 - a1;

            double b1 = b.Y;
            double b2 = a.Y;
            double ba = b2 - b1;

            // vector 2
            double c1 = c.X;
            double c2 = a.X;
            double ca = c2 - c1;

            double d1 = c.Y;
            double d2 = a.Y;
            double da = d2 - d1;


            // A zero-length vector makes the angle undefined, so 0 is returned, as in the other
            // angle methods.
            if (Math.Sqrt(aa * aa + ba * ba) * Math.Sqrt(ca * ca + da * da) != 0)
            {
                double area = (aa * ca + ba * da) / (Math.Sqrt(aa * aa + ba * ba) * Math.Sqrt(ca * ca + da * da));

                if (area >= 1)
                    return 0;

                area = Math.Acos(area);

                area = area * 180 / Math.PI;
                return (int)area;
            }
            return 0;
        }

        /// <summary>
        /// AngleLine version of the intersection angle, with StartPoint and EndPoint in place of
        /// X1/Y1 and X2/Y2.
        /// </summary>
        public int CalculateIntersectionAngle(System.Windows.Point p, AngleLine l1, AngleLine l2)
        {
            // Intersecetion point at l1,l2.
            Point a = new Point((int)p.X, (int)p.Y),

            // line 1 end points.
                 b = new Point((int)l1.StartPoint.X, (int)l1.StartPoint.Y).Equals(a) ? new Point((int)l1.EndPoint.X, (int)l1.EndPoint.Y) : new Point((int)l1.StartPoint.X, (int)l1.StartPoint.Y),

            // line 2 end points.
                 c = new Point((int)l2.StartPoint.X, (int)l2.StartPoint.Y).Equals(a) ? new Point((int)l2.EndPoint.X, (int)l2.EndPoint.Y) : new Point((int)l2.StartPoint.X, (int)l2.StartPoint.Y);

            // vector 1
            double a1 = b.X;
            double a2 = a.X;
            double aa = a2 - a1;

            double b1 = b.Y;
            double b2 = a.Y;
            double ba = b2 - b1;

            // vector 2
            double c1 = c.X;
            double c2 = a.X;
            double ca = c2 - c1;

            double d1 = c.Y;
            double d2 = a.Y;
            double da = d2 - d1;

            if (Math.Sqrt(aa * aa + ba * ba) * Math.Sqrt(ca * ca + da * da) != 0)
            {
                double area = (aa * ca + ba * da) / (Math.Sqrt(aa * aa + ba * ba) * Math.Sqrt(ca * ca + da * da));

                if (area >= 1)
                    return 0;

                area = Math.Acos(area);

                area = area * 180 / Math.PI;
                return (int)area;
            }
            return 0;
        }

        /// <summary>
        /// Returns the supplementary angle, so 60 becomes 120. A degenerate input, where the
        /// intersection angle is 0, gives 180.
        /// </summary>
        public int CalculateNegativeIntersectionAngle(System.Windows.Point p, AngleLine l1, AngleLine l2)
        {
            return 180 - CalculateIntersectionAngle(p, l1, l2);
        }

        public int CalculateNegativeIntersectionAngle(System.Windows.Point p, Line l1, Line l2)
        {
            return 180 - CalculateIntersectionAngle(p, l1, l2);
        }


        #endregion
        #region RemovePoints
        /// <summary>
        /// tempList refers to the same list object as _angles, so matches are removed from the
        /// caller's list in place, and that same list is returned. Every entry with exactly equal X
        /// and Y is removed, and the backward loop visits every remaining index.
        /// </summary>
        public System.Collections.Generic.List<System.Windows.Point> RemovePoint(System.Collections.Generic.List<System.Windows.Point> _angles, System.Windows.Point point1)
        {
            System.Collections.Generic.List<System.Windows.Point> tempList = _angles;
            for (int j = _angles.Count - 1; j >= 0; j--)
            {
                double x1, y1, x2, y2;
                x1 = _angles[j].X;
                y1 = _angles[j].Y;
                x2 = point1.X;
                y2 = point1.Y;
                if (x1 == x2 && y1 == y2)
                {
                    tempList.Remove(tempList[j]);
                }
            }
            return tempList;
        }
        #endregion
        #region Smart Snap

        /// <summary>
        /// If the truncated lines share an exact endpoint, the original lines are measured at p.
        /// Otherwise each line is replaced by a segment from its endpoint farther from p to p. For
        /// example, with l1 from (0,0) to (80,0) and p=(60,0), the distances are 60 and 20, so nl1
        /// runs from (0,0) to p.
        /// </summary>
        public int CalculateSmartIntersectionAngle(System.Windows.Point p, Line l1, Line l2)
        {
            // Intersecetion point at l1,l2.
            Point point = new Point((int)p.X, (int)p.Y);
            Point l1start = new Point((int)l1.X1, (int)l1.Y1);
            Point l2start = new Point((int)l2.X1, (int)l2.Y1);
            Point l1end = new Point((int)l1.X2, (int)l1.Y2);
            Point l2end = new Point((int)l2.X2, (int)l2.Y2);

            bool l1start_l2start = IsInExactMount(l1start, l2start);
            bool l1start_l2end = IsInExactMount(l1start, l2end);
            bool l1end_l2start = IsInExactMount(l1end, l2start);
            bool l1end_l2end = IsInExactMount(l1end, l2end);

            System.Collections.Generic.List<double> allpoints_l1 = new System.Collections.Generic.List<double>()
            {
                PointLength(point,l1start),
                PointLength(point,l1end)
            };

            System.Collections.Generic.List<double> allpoints_l2 = new System.Collections.Generic.List<double>()
            {
                PointLength(point,l2start),
                PointLength(point,l2end)
            };

            System.Collections.Generic.List<Point> checkpoints_l1 = new System.Collections.Generic.List<Point>() { l1start, l1end };


            System.Collections.Generic.List<Point> checkpoints_l2 = new System.Collections.Generic.List<Point>() { l2start, l2end };


            Point pointstart2 = LastBiggest(allpoints_l2, checkpoints_l2);
            Point pointstart1 = LastBiggest(allpoints_l1, checkpoints_l1);
         

            Line nl1 = new Line()
            {
                X1 = pointstart1.X,
                Y1 = pointstart1.Y,
                X2 = point.X,
                Y2 = point.Y
            };

            Line nl2 = new Line()
            {
                X1 = pointstart2.X,
                Y1 = pointstart2.Y,
                X2 = point.X,
                Y2 = point.Y
            };

            if (l1start_l2start || l1start_l2end || l1end_l2start || l1end_l2end)
                return CalculateIntersectionAngle(p, l1, l2);
            return CalculateIntersectionAngle(p, nl1, nl2);
        }

        /// <summary>
        /// Integer Euclidean distance between two points, returned as a double.
        /// </summary>
        public double PointLength(Point p1, Point p2)
        {
            int xdis = Math.Abs(p1.X - p2.X);
            int ydis = Math.Abs(p1.Y - p2.Y);
            int length = xdis * xdis + ydis * ydis;
            double dist = Math.Sqrt(length);
            return dist;
        }

        /// <summary>
        /// Scans from the last index with a strict comparison, so a tie returns the highest index:
        /// lengths [5,5] give points[1]. With an empty length list, points[0] is returned.
        /// </summary>
        public Point FirstBiggest(System.Collections.Generic.List<double> length, System.Collections.Generic.List<Point> points)
        {
            int position = 0;
            double xbig = Double.NegativeInfinity;
            for (int i = length.Count - 1; i >= 0; i--)
            {
                if (length[i] > xbig)
                {
                    xbig = length[i];
                    position = i;
                }
            }
            return points[position];
        }

        /// <summary>
        /// Scans forward with a strict comparison, so a tie keeps the lowest index: lengths [5,5]
        /// give points[0]. The smart angle therefore uses the start point when both ends are
        /// equally far from p.
        /// </summary>
        public Point LastBiggest(System.Collections.Generic.List<double> length, System.Collections.Generic.List<Point> points)
        {
            int position = 0;
            double xbig = Double.NegativeInfinity;
            for (int i = 0; i < length.Count; i++)
            {
                if (length[i] > xbig)
                {
                    xbig = length[i];
                    position = i;
                }
            }
            return points[position];
        }
        /// <summary>
        /// Returns an offset near the vertex. When the vertex lies more than POINT_RADIUS from both
        /// axes and both far endpoints have a greater Y, it moves up by 15; otherwise, if both have
        /// a greater X, it moves left by 15. For example, (100,100) with far ends (80,150) and
        /// (130,140) gives (100,85).
        /// </summary>
        public System.Windows.Point AnglePoint(Line l1, Line l2, System.Windows.Point point)
        {
            Point pt = new Point((int)point.X, (int)point.Y),
                  line1pts = new Point((int)l1.X1, (int)l1.Y1).Equals(pt) ? new Point((int)l1.X2, (int)l1.Y2) : new Point((int)l1.X1, (int)l1.Y1),
                  line2pts = new Point((int)l2.X1, (int)l2.Y1).Equals(pt) ? new Point((int)l2.X2, (int)l2.Y2) : new Point((int)l2.X1, (int)l2.Y1);
            if (point.X > POINT_RADIUS && pt.Y > POINT_RADIUS)
            {
                if (line1pts.Y > pt.Y && line2pts.Y > pt.Y)
                    return new System.Windows.Point(point.X, (point.Y - POINT_RADIUS + 5));
                else if (line1pts.X > pt.X && line2pts.X > pt.X)
                    return new System.Windows.Point(point.X - 15, point.Y);
            }
            return point;
        }

        public bool PointOnLine(Line l, System.Windows.Point p)
        {
            // The sum of p's distances to both ends equals the segment's span on an axis only when
            // p lies between the ends on that axis. The test therefore accepts any point in the
            // bounding box, within 1 pixel: for the line (0,0) to (10,10), p=(10,0) returns true.
            double d1 = Math.Abs(p.X - l.X1);
            double d2 = Math.Abs(p.Y - l.Y1);
            double d3 = Math.Abs(p.X - l.X2);
            double d4 = Math.Abs(p.Y - l.Y2);
            double b1 = Math.Abs(l.X1 - l.X2);
            double b2 = Math.Abs(l.Y1 - l.Y2);
            double b3 = d1 + d3;
            double b4 = d2 + d4;
            return Math.Abs(b1 - b3) < 1 && Math.Abs(b2 - b4) < 1;
        }
        #endregion
        #region Differ Shortest Path
        /// <summary>
        /// Returns p2 only when its geometry area is strictly larger; on a tie, or when p1 is
        /// larger, p1 is returned.
        /// </summary>
        public System.Windows.Shapes.Path ShortestPath(System.Windows.Shapes.Path p1, System.Windows.Shapes.Path p2)
        {
            double s1 = p1.Data.GetArea();
            double s2 = p2.Data.GetArea();
            if (s1 < s2)
            {
                return p2;
            }
            else
            {
                return p1;
            }
        }
        #endregion
        #endregion
    }
}
