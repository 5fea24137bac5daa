using System.Windows;


namespace TelnoRen.Present.MyControls.Drawing
{
    /// <summary>
    /// An infinite line in the plane, Ax + By + C = 0; used to offset path edges and intersect
    /// them.
    /// </summary>
    public struct Line2D
    {
        private double a;
        private double b;
        private double c;

        public double A
        {
            get { return this.a; }
            set { this.a = value; }
        }

        public double B
        {
            get { return this.b; }
            set { this.b = value; }
        }

        public double C
        {
            get { return this.c; }
            set { this.c = value; }
        }

        /// <summary>
        /// Line in the form Ax + By + C = 0.
        /// </summary>
        public Line2D(double a, double b, double c)
        {
            this.a = 0;
            this.b = 0;
            this.c = 0;

            this.A = a;
            this.B = b;
            this.C = c;
        }

        public Line2D(Point pt1, Point pt2)
        {
            this.a = 0;
            this.b = 0;
            this.c = 0;

            // Line through both points, e.g. (0,0) and (1,1) gives A = -1, B = 1, C = 0, i.e. -x +
            // y = 0.
            A = pt1.Y - pt2.Y;
            B = pt2.X - pt1.X;
            C = pt1.X * pt2.Y - pt2.X * pt1.Y;
        }

        /// <summary>
        /// Shifts the line by the vector and keeps its direction. C becomes C - A·vx - B·vy, so
        /// every point p on the old line maps to p + v on the new one.
        /// </summary>
        public static Line2D operator +(Line2D line, Vector vect)
        {
            return new Line2D(line.A, line.B, line.C - line.A * vect.X - line.B * vect.Y);
        }

        /// <summary>
        /// Returns the intersection point. For parallel lines det is 0 and the coordinates come out
        /// as infinity or NaN.
        /// </summary>
        public static Point operator *(Line2D line1, Line2D line2)
        {
            double det = line1.A * line2.B - line2.A * line1.B;
            double x = (line1.B * line2.C - line2.B * line1.C) / det;
            double y = (line2.A * line1.C - line1.A * line2.C) / det;
            return new Point(x, y);
        }

        public override string ToString()
        {
            return string.Format("{0}x + {1}y + {2}", this.A, this.B, this.C);
        }
    }
}
