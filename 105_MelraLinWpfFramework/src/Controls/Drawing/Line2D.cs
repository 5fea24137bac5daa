/*
 * Represents a line as Ax + By + C = 0, with operators to shift it by a vector and to intersect
 * two lines.
 */
using System.Windows;

namespace MelraLin.WpfFramework.Controls.Drawing;

//https://www.hackerearth.com/practice/math/geometry/line-intersection-and-its-applications/tutorial/

public struct Line2D
{
    public Line2D(double a, double b, double c)
    {
        A = a;
        B = b;
        C = c;
    }

    /// <summary>
    /// Uses two points to create a linear equation.
    /// </summary>
    public Line2D(Point pt1, Point pt2)
    {
        // For the points (0,0) and (1,1) this gives A = -1, B = 1 and C = 0, which is the line y =
        // x.
        A = pt1.Y - pt2.Y;
        B = pt2.X - pt1.X;
        C = (pt1.X * pt2.Y) - (pt2.X * pt1.Y);
    }

    public double A { get; set; }

    public double B { get; set; }

    public double C { get; set; }

    /// <summary>
    /// Shifting by vect substitutes x - vect.X for x and y - vect.Y for y, which changes only C.
    /// </summary>
    public static Line2D operator +(Line2D line, Vector vect) =>
        new Line2D(line.A, line.B, line.C - (line.A * vect.X) - (line.B * vect.Y));

    /// <summary>
    /// Uses Cramer's rule. For x + y - 2 and x - y, factor is -2 and the point is (1,1). For
    /// parallel lines, factor is 0.
    /// </summary>
    public static Point operator *(Line2D line1, Line2D line2)
    {
        var factor = (line1.A * line2.B) - (line2.A * line1.B);

        return new Point(
            ((line1.B * line2.C) - (line2.B * line1.C)) / factor,
            ((line2.A * line1.C) - (line1.A * line2.C)) / factor);
    }

    public override string ToString() => $"{A}x + {B}y + {C}";
}
