/*
 * Geometry helpers that join WPF Line shapes and AngleLine objects at their ends and measure the
 * angle between them. Two ends count as joined when, after their coordinates are cut to whole
 * numbers, they lie less than POINT_RADIUS apart; the IsInExactMount overloads need equal
 * coordinates instead. The angle methods find the joint, take the far end of each line, and return
 * the angle between the two far-end-to-joint vectors in whole degrees from 0 to 180. A joint of
 * (0,0) stands for no joint found.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Shapes;

namespace TelnoRen.Present.MyControls.Drawing
{
    class AngleHelper
    {
        /// <summary>
        /// Join tolerance in coordinate units; AnglePoint also uses it for a 15-unit label offset
        /// (20*3/4 in integer math).
        /// </summary>
        public const int POINT_RADIUS = 20;

        public bool IsInMount(Line l1, Line l2)
        {
            // A null line, or the same Line object given twice, never counts as joined; otherwise
            // the four end pairings are tried, start-start first.
            if ((l1 == null) || (l2 == null)) return false;
            if (l1.Equals(l2)) return false;
            if(IsInMount(new Point((int)l1.X1,(int)l1.Y1),new Point((int)l2.X1,(int)l2.Y1))) return true;
            if(IsInMount(new Point((int)l1.X1,(int)l1.Y1),new Point((int)l2.X2,(int)l2.Y2))) return true;
            if (IsInMount(new Point((int)l1.X2,(int)l1.Y2),new Point((int)l2.X1,(int)l2.Y1))) return true;
            if(IsInMount(new Point((int)l1.X2,(int)l1.Y2),new Point((int)l2.X2,(int)l2.Y2))) return true;
            return false;
        }
        /// <summary>
        /// True when (x,y) lies within POINT_RADIUS of either end of l1.
        /// </summary>
        public bool IsInMount(Line l1, double x, double y)
        {
            Point pl1 = new Point((int)l1.X1, (int)l1.Y1);
            Point pl2 = new Point((int)l1.X2, (int)l1.Y2);
            Point p = new Point((int)x, (int)y);

            if ( IsInMount(p, pl1) ) return true;
            if ( IsInMount(p, pl2) ) return true;
            return false;
        }
        public bool IsInMount(AngleLine l1, double x, double y)
        {
            Point pl1 = new Point((int)l1.StartPoint.X, (int)l1.StartPoint.Y);
            Point pl2 = new Point((int)l1.EndPoint.X, (int)l1.EndPoint.Y);
            Point p = new Point((int)x, (int)y);

            if (IsInMount(p, pl1)) return true;
            if (IsInMount(p, pl2)) return true;
            return false;
        }
        /// <summary>
        /// Strict Euclidean test: (0,0) and (12,15) are about 19.2 apart and join, but (0,0) and
        /// (12,16) are exactly 20 apart and do not.
        /// </summary>
        private static bool IsInMount(Point a, Point b)
        {
            double x = (a.X - b.X) * (a.X - b.X);
            double y = (a.Y - b.Y) * (a.Y - b.Y);
            double l = Math.Sqrt(x + y);
            if (l < POINT_RADIUS)
                return true;
            return false;
        }


        /// <summary>
        /// Returns the angle in whole degrees between the two lines at their shared end, 0 to 180.
        /// The far end of each line is the one away from the mount point.
        /// </summary>
        public int CalculateAngle(Line l1, Line l2)
        {
            // MountPoint returns one of l1's own ends, so l1's far end can be picked by exact
            // equality; l2's ends may sit up to the radius away, so its far end is picked with the
            // tolerant test.
            Point mountPoint = MountPoint(l1, l2);
            Point p1 = ( ( new Point( (int) l1.X1, (int) l1.Y1 )).Equals( mountPoint ) ) ? new Point((int)l1.X2, (int)l1.Y2) : new Point((int)l1.X1, (int)l1.Y1);
            Point p2 = IsInMount(new Point( (int)l2.X1, (int)l2.Y1 ), mountPoint) ? new Point((int)l2.X2, (int)l2.Y2) : new Point((int)l2.X1, (int)l2.Y1);

            double A = p1.X ;
            double B = mountPoint.X ;
            double C = p2.X ;
            double D = mountPoint.X;

            double A1 = p1.Y ;
            double B1 = mountPoint.Y ;
            double C1 = p2.Y ;
            double D1 = mountPoint.Y ;

            // Both vectors run from a far end to the joint. Example: joint (0,0) with far ends
            // (10,0) and (0,10) gives (-10,0) and (0,-10), a dot product of 0, a cosine of 0 and
            // so 90 degrees.
            double a = B - A ;
            double a1 = B1 - A1 ;
            double b = D - C ;
            double b1 = D1 - C1;
            // If a far end lies on the joint, its vector has zero length and the division would
            // fail, so 0 is returned instead.
            if (Math.Sqrt(a * a + a1 * a1) * Math.Sqrt(b * b + b1 * b1) != 0)
            {
            double angle = (a*b + a1*b1) / ( Math.Sqrt(a * a + a1 * a1) * Math.Sqrt(b * b + b1 * b1) );
            // Rounding can push the cosine of parallel vectors to 1 or slightly above it, outside
            // the range Acos accepts; such lines report 0 degrees.
            if (angle >= 1)
                return 0;

            angle = Math.Acos( angle ) * 180 / Math.PI;
            // The cast drops the fraction, so 89.9 degrees becomes 89.
            return (int) angle;
            }
        	return 0;
        }


    /// <summary>
    /// Moves whichever end of l is nearer to p by Manhattan distance onto p, changing l in place
    /// and returning the same object; on a tie the second end moves. Example: l from (0,0) to
    /// (100,0) with p at (5,3) gives distances 8 and 98, so the start becomes (5,3).
    /// </summary>
    public Line MountPoint(Line l, Point p)
	{
        double a1 = Math.Abs(l.X1 - p.X);
        double a2 = Math.Abs(l.X2 - p.X);
        double a3 = Math.Abs(l.Y1 - p.Y);
        double a4 = Math.Abs(l.Y2 - p.Y);
        double d1 = (a1 + a3);
        double d2 = (a2 + a4);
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
        /// Exact double comparison with no tolerance and no cutting to whole numbers; the trailing
        /// numbers name the end pairing being tried.
        /// </summary>
        public bool IsInExactMount(Line l1, Line l2)
        {
            if ((l1.X1 == l2.X1) && (l1.Y1 == l2.Y1)) //1-3
                return true;
            if ((l1.X1 == l2.X2) && (l1.Y1 == l2.Y2)) //1-4
                return true;
            if ((l1.X2 == l2.X1) && (l1.Y2 == l2.Y1)) //2-3
                return true;
            if ((l1.X2 == l2.X2) && (l1.Y2 == l2.Y2)) //2-4
                return true;
            return false;
        }

        public bool IsInExactMount(Point a, Point b)
        {
            if ((a.X == b.X) && (a.Y == b.Y))
                return true;
            return false;
        }

        public bool IsInExactMount(AngleLine l1, AngleLine l2)
        {
            if ((l1.StartPoint.X == l2.StartPoint.X) && (l1.StartPoint.Y == l2.StartPoint.Y)) return true;
            if ((l1.StartPoint.X == l2.EndPoint.X) && (l1.StartPoint.Y == l2.EndPoint.Y)) return true;
            if ((l1.EndPoint.X == l2.StartPoint.X) && (l1.EndPoint.Y == l2.StartPoint.Y)) return true;
            if ((l1.EndPoint.X == l2.EndPoint.X) && (l1.EndPoint.Y == l2.EndPoint.Y)) return true;
            return false;
        }
        public double LineLength(Line l1)
        {
            if ((l1 != null))
            {
                double a = Math.Abs (l1.X1 - l1.X2 );
                double b = Math.Abs( l1.Y1 - l1.Y2 );
                double c = a * a + b * b;
            double length = Math.Sqrt(c);
                return length;
            }
            return 0.0;
        }

        public double LineLength(AngleLine l1)
        {
            if ((l1 != null))
            {
                double a = Math.Abs(l1.StartPoint.X - l1.EndPoint.X);
                double b = Math.Abs(l1.StartPoint.Y - l1.EndPoint.Y);
                double c = a * a + b * b;
                double length = Math.Sqrt(c);
                return length;
            }
            return 0.0;
        }

        /// <summary>
        /// Returns a's end, cut to whole numbers, not b's end, so the result may lie up to
        /// POINT_RADIUS from b's end; pairings are tried start-start, start-end, end-start,
        /// end-end.
        /// </summary>
        public Point MountPoint(Line a, Line b)
        {
            Point pa1 = new Point((int)a.X1, (int)a.Y1);
            Point pa2 = new Point((int)a.X2, (int)a.Y2);
            Point pb1 = new Point((int)b.X1, (int)b.Y1);
            Point pb2 = new Point((int)b.X2, (int)b.Y2);

            if (IsInMount(pa1, pb1)) return pa1;
            if (IsInMount(pa1, pb2)) return pa1;
            if (IsInMount(pa2, pb1)) return pa2;
            if (IsInMount(pa2, pb2)) return pa2;
            return new Point(0, 0);
        }

        /// <summary>
        /// The first end of the line within the radius of p wins, the start before the end.
        /// </summary>
        public Point GetMountPoint(Line a, Point p)
        {
            if (IsInMount(new Point((int)a.X1, (int)a.Y1), p)) return new Point((int)a.X1, (int)a.Y1);
            if(IsInMount(new Point((int)a.X2,(int)a.Y2),p)) return new Point((int)a.X2, (int)a.Y2);
            return new Point(0, 0);
        }

        public Point GetMountPoint(AngleLine a, Point p)
        {
            if (IsInMount(new Point((int)a.StartPoint.X, (int)a.StartPoint.Y), p)) return new Point((int)a.StartPoint.X, (int)a.StartPoint.Y);
            if (IsInMount(new Point((int)a.EndPoint.X, (int)a.EndPoint.Y), p)) return new Point((int)a.EndPoint.X, (int)a.EndPoint.Y);
            return new Point(0, 0);
        }


        /// <summary>
        /// p should match a line end exactly once cut to whole numbers: for each line, if the start
        /// equals p the end is taken as the far end, and otherwise the start is, even when p
        /// matches neither end.
        /// </summary>
        public int CalculateIntersectionAngle(Point p, Line l1, Line l2)
        {
            Point point = new Point((int)p.X, (int)p.Y);
            Point p1 = ( ( new Point( (int)l1.X1, (int)l1.Y1 )).Equals( point ) ) ? new Point((int)l1.X2, (int)l1.Y2) : new Point((int)l1.X1, (int)l1.Y1);
            Point p2 = ( (new Point( (int)l2.X1, (int)l2.Y1 )).Equals( point ) ) ? new Point((int)l2.X2, (int)l2.Y2) : new Point((int)l2.X1, (int)l2.Y1);

            double A = p1.X ;
            double B = point.X ;
            double C = p2.X ;
            double D = point.X;

            double A1 = p1.Y ;
            double B1 = point.Y ;
            double C1 = p2.Y ;
            double D1 = point.Y ;

            double a = B - A ;
            double a1 = B1 - A1 ;
            double b = D - C ;
            double b1 = D1 - C1;
            if ( Math.Sqrt(a * a + a1 * a1) * Math.Sqrt(b * b + b1 * b1) != 0)
            {
                double angle = (a*b + a1*b1) / ( Math.Sqrt(a * a + a1 * a1) * Math.Sqrt(b * b + b1 * b1) );
            if (angle >= 1)
                return 0;

            angle = Math.Acos( angle ) * 180 / Math.PI;
            return (int) angle;
            }
        	return 0;
        }

        public int Calculate360IntersectionAngle(Point p, Line l1, Line l2)
        {
            Point mountPoint = MountPoint(l1, l2);
            Point p1 = ((new Point((int)l1.X1, (int)l1.Y1)).Equals(mountPoint)) ? new Point((int)l1.X2, (int)l1.Y2) : new Point((int)l1.X1, (int)l1.Y1);
            Point p2 = IsInMount(new Point((int)l2.X1, (int)l2.Y1), mountPoint) ? new Point((int)l2.X2, (int)l2.Y2) : new Point((int)l2.X1, (int)l2.Y1);

            double A = p1.X;
            double B = mountPoint.X;
            double C = p2.X;
            double D = mountPoint.X;

            double A1 = p1.Y;
            double B1 = mountPoint.Y;
            double C1 = p2.Y;
            double D1 = mountPoint.Y;

            double a = B - A;
            double a1 = B1 - A1;
            double b = D - C;
            double b1 = D1 - C1;
            if (Math.Sqrt(a * a + a1 * a1) * Math.Sqrt(b * b + b1 * b1) != 0)
            {
                double angle = (a * b + a1 * b1) / (Math.Sqrt(a * a + a1 * a1) * Math.Sqrt(b * b + b1 * b1));
                if (angle >= 1)
                    return 0;

                angle = Math.Acos(angle) * 180 / Math.PI;
                return (int)angle;
            }
            return 0;
        }

        /// <summary>
        /// The same calculation as the Line overload, with StartPoint compared exactly against p to
        /// choose the far end.
        /// </summary>
        public int CalculateIntersectionAngle(Point p, AngleLine l1, AngleLine l2)
        {
            Point point = new Point((int)p.X, (int)p.Y);
            Point p1 = (new Point((int)l1.StartPoint.X, (int)l1.StartPoint.Y).Equals(point)) ? new Point((int)l1.EndPoint.X, (int)l1.EndPoint.Y) : new Point((int)l1.StartPoint.X, (int)l1.StartPoint.Y);
            Point p2 = (new Point((int)l2.StartPoint.X, (int)l2.StartPoint.Y).Equals(point)) ? new Point((int)l2.EndPoint.X, (int)l2.EndPoint.Y) : new Point((int)l2.StartPoint.X, (int)l2.StartPoint.Y);

            double A = p1.X;
            double B = point.X;
            double C = p2.X;
            double D = point.X;

            double A1 = p1.Y;
            double B1 = point.Y;
            double C1 = p2.Y;
            double D1 = point.Y;

            double a = B - A;
            double a1 = B1 - A1;
            double b = D - C;
            double b1 = D1 - C1;
            if (Math.Sqrt(a * a + a1 * a1) * Math.Sqrt(b * b + b1 * b1) != 0)
            {
                double angle = (a * b + a1 * b1) / (Math.Sqrt(a * a + a1 * a1) * Math.Sqrt(b * b + b1 * b1));
                if (angle >= 1)
                    return 0;

                angle = Math.Acos(angle) * 180 / Math.PI;
                return (int)angle;
            }
            return 0;
        }
        /// <summary>
        /// Supplementary angle: 60 degrees gives 120. When the inner method returns 0 for a
        /// zero-length line, this returns 180.
        /// </summary>
        public int CalculateNegativeIntersectionAngle(Point p, AngleLine l1, AngleLine l2)
        {
            return 180 - CalculateIntersectionAngle(p, l1, l2);
        }

        public int CalculateNegativeIntersectionAngle(Point p, Line l1, Line l2)
        {
            return 180 - CalculateIntersectionAngle(p, l1, l2);
        }

        /// <summary>
        /// newAngles refers to the list passed in, so every point equal to point1 is removed from
        /// the caller's own list, and that list is returned. Scanning backwards keeps the indices
        /// still to be visited valid while items are removed.
        /// </summary>
        public List<Point> RemovePoint(List<Point> _angles, Point point1)
        {
            List<Point> newAngles = _angles;
            for (int i = _angles.Count - 1; i >= 0; i--)
            {
                if ((_angles[i].X == point1.X) && (_angles[i].Y == point1.Y))
                    newAngles.Remove(newAngles[i]);
            }
            return newAngles;

        }

        /// <summary>
        /// If the lines share an exact end, the angle is measured at p on the lines as given.
        /// Otherwise p is treated as a crossing point: each line is replaced by a segment from its
        /// end farthest from p to p. Example: l1 (0,0)-(100,0), l2 (50,-50)-(50,50), p (50,0): both
        /// distances tie at 50, LastBiggest keeps the starts (0,0) and (50,-50), and the result is
        /// 90 degrees.
        /// </summary>
        public int CalculateSmartIntersectionAngle(Point p, Line l1, Line l2)
        {
            Point point = new Point((int)p.X, (int)p.Y);
            Point p1 = new Point((int)l1.X1, (int)l1.Y1);
            Point p2 = new Point((int)l2.X1, (int)l2.Y1);
            Point p3 = new Point((int)l1.X2, (int)l1.Y2);
            Point p4 =  new Point((int)l2.X2, (int)l2.Y2);
            bool l1l2 = IsInExactMount(p1, p2);
            bool l1l4 = IsInExactMount(p1, p4);
            bool l2l3 = IsInExactMount(p3, p2);
            bool l3l4 = IsInExactMount(p3, p4);
            List<double> line1 = new List<double>() { PointLength(point, p1), PointLength(point, p3) };
            List<double> line2 = new List<double>() { PointLength(point, p2), PointLength(point, p4) };
            List<Point> points1 = new List<Point>() { p1, p3 };
            List<Point> points2 = new List<Point>() { p2, p4 };
            Point pp2 = LastBiggest(line2,points2);
            Point pp1 = LastBiggest(line1,points1);
            // p is placed as the second end, so CalculateIntersectionAngle finds that the start
            // differs from p and uses it as the far end.
            Line nl1 = new Line(){X1 = pp1.X,Y1 = pp1.Y,X2 = point.X,Y2 = point.Y};
            Line nl2 = new Line(){X1 = pp2.X,Y1 = pp2.Y,X2 = point.X,Y2 = point.Y};
            if(l1l2 || l1l4 || l2l3 || l3l4)
                return CalculateIntersectionAngle(p, l1, l2);
            else 
                return CalculateIntersectionAngle(p, nl1,nl2);
        }

        public double PointLength(Point p1, Point p2)
        {
            double a = Math.Abs(p1.X - p2.X);
            double b = Math.Abs(p1.Y - p2.Y);
            double c = a * a + b * b;
            double length = Math.Sqrt(c);
            return length;
        }

        /// <summary>
        /// Scans from the end with a strict comparison, so among equal maxima the highest index
        /// wins. With empty lists the index stays 0, and points[0] then throws.
        /// </summary>
        public Point FirstBiggest(List<double> length, List<Point> points)
        {
            int index = 0;
            double l = Double.NegativeInfinity;
            for (int i = length.Count - 1; i >= 0; i--) //first biggest
            {
                if (length[i] > l)
                {
                    l = length[i];
                    index = i;
                }
            }
            return points[index];
        }

        /// <summary>
        /// Scans from the start with a strict comparison, so among equal maxima the lowest index
        /// wins; length and points must match entry for entry.
        /// </summary>
        public Point LastBiggest(List<double> length, List<Point> points)
        {
            int  index = 0;
            double l = Double.NegativeInfinity;
            for (int i = 0; i < length.Count; i++) // last biggest
            {
                if (length[i] > l)
                {
                    l = length[i];
                    index = i;
                }
            }
            return points[index];
        }

        /// <summary>
        /// Places an angle label. It is moved only when point is more than POINT_RADIUS from the
        /// left and top edges: if both far ends lie below the joint (larger Y), it moves 15 units
        /// up; otherwise, if both lie to the right, it moves 15 units left.
        /// </summary>
        public Point AnglePoint(Line l1,Line l2,Point point)
        {
            Point mount =  new Point ((int)point.X, (int)point.Y);
            Point p1 = (new Point((int)l1.X1, (int)l1.Y1).Equals(mount)) ? new Point((int)l1.X2, (int)l1.Y2) : new Point((int)l1.X1, (int)l1.Y1);
            Point p2 = (new Point((int)l2.X1, (int)l2.Y1).Equals(mount)) ? new Point((int)l2.X2, (int)l2.Y2) : new Point((int)l2.X1, (int)l2.Y1);
            if (point.X > POINT_RADIUS && mount.Y > POINT_RADIUS) //ortadaki
            {
                if (p1.Y > mount.Y && p2.Y > mount.Y) return new Point(point.X,point.Y - POINT_RADIUS*3/4);//ust
                if (p1.X > mount.X && p2.X > mount.X) return new Point(point.X - POINT_RADIUS * 3 / 4, point.Y);//sag
            }
            return point;
        }

        /// <summary>
        /// Per axis, compares p's summed distances to both ends with the line's extent, within 1
        /// unit. This holds for any point inside the segment's bounding box: for (0,0)-(10,10), p
        /// (10,0) gives 10 against 10 on both axes and returns true.
        /// </summary>
        public bool PointOnLine(Line l, Point p)
        {
    
            double a = Math.Abs(p.X - l.X1);
            double b = Math.Abs(p.Y - l.Y1);
            double c = Math.Abs(p.X - l.X2);
            double d = Math.Abs(p.Y - l.Y2);
            double e = Math.Abs(l.X1 - l.X2);
            double f = Math.Abs(l.Y1 - l.Y2);
            double g = a + c;
            double h = b + d;
            return (Math.Abs(e - g) < 1) && (Math.Abs(f - h) < 1);
        }

        /// <summary>
        /// Returns the path whose Data geometry has the larger area; when the areas are equal, p1
        /// is returned.
        /// </summary>
        public Path ShortestPath(Path p1, Path p2)
        {
            double a = p1.Data.GetArea();
            double b = p2.Data.GetArea();
            if (a < b)
                return p2;
            return p1;
        }

    }
}
