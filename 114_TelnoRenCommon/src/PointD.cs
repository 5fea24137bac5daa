/*
 * Mutable two-dimensional point or vector with double coordinates, built from raw values or a WPF
 * Point, supporting addition, subtraction, scaling and length; Distance is the length of the
 * difference of two points.
 */
using System;
using System.Windows;

namespace TelnoRen.Common
{
    public struct PointD
    {
        public double X;
        public double Y;

        public PointD(double x, double y)
        {
            X = x;
            Y = y;
        }

        public PointD(Point origin)
        {
            X = origin.X;
            Y = origin.Y;
        }

        public void SetPoint(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double GetLength()
        {
            // Euclidean length: (3, 4) gives sqrt(9 + 16) = 5.
            return Math.Abs(Math.Sqrt(X*X + Y*Y));
        }

        public static PointD operator +(PointD left, PointD right)
        {
            return new PointD(left.X + right.X, left.Y + right.Y);
        }

        public static PointD operator *(double left, PointD right)
        {
            return new PointD(left*right.X, left*right.Y);
        }

        /// <summary>
        /// Dividing by zero gives infinity or NaN components rather than throwing.
        /// </summary>
        public static PointD operator /(PointD left, double right)
        {
            return new PointD(left.X/right, left.Y/right);
        }

        public static PointD operator -(PointD left, PointD right)
        {
            return new PointD(left.X - right.X, left.Y - right.Y);
        }

        public override string ToString()
        {
            return string.Format("X: {0} Y: {1}", X, Y);
        }

        public static double Distance(PointD p1, PointD p2)
        {
            // Distance((1, 1), (4, 5)) is the length of (3, 4), which is 5.
            return (p2 - p1).GetLength();
        }
    }
}
