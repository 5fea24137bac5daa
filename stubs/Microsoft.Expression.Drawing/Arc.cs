// Stand-in for Microsoft.Expression.Drawing (Blend SDK): a plain arc shape on the ellipse that fits the shape's bounds,
// from StartAngle to EndAngle in degrees (0 at the top, clockwise; by default the quarter from the top to the right).
// With an ArcThickness above 0 it is the band of that width inside the ellipse; a sweep of 360 degrees or more is the
// whole ellipse (or ring).
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Microsoft.Expression.Shapes
{
    public class Arc : Shape
    {
        public static readonly DependencyProperty StartAngleProperty = DependencyProperty.Register(nameof(StartAngle), typeof(double), typeof(Arc),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty EndAngleProperty = DependencyProperty.Register(nameof(EndAngle), typeof(double), typeof(Arc),
            new FrameworkPropertyMetadata(90.0, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty ArcThicknessProperty = DependencyProperty.Register(nameof(ArcThickness), typeof(double), typeof(Arc),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender));

        public double StartAngle
        {
            get => (double)GetValue(StartAngleProperty);
            set => SetValue(StartAngleProperty, value);
        }

        public double EndAngle
        {
            get => (double)GetValue(EndAngleProperty);
            set => SetValue(EndAngleProperty, value);
        }

        public double ArcThickness
        {
            get => (double)GetValue(ArcThicknessProperty);
            set => SetValue(ArcThicknessProperty, value);
        }

        protected override Geometry DefiningGeometry
        {
            get
            {
                double width = ActualWidth, height = ActualHeight;
                if (width <= 0 || height <= 0)
                    return Geometry.Empty;
                var center = new Point(width / 2, height / 2);
                double rx = width / 2, ry = height / 2;
                double thickness = Math.Max(0, Math.Min(ArcThickness, Math.Min(rx, ry)));
                double sweep = EndAngle - StartAngle;

                if (Math.Abs(sweep) >= 360)
                {
                    var outer = new EllipseGeometry(center, rx, ry);
                    if (thickness <= 0)
                        return outer;
                    var ring = new GeometryGroup { FillRule = FillRule.EvenOdd };
                    ring.Children.Add(outer);
                    ring.Children.Add(new EllipseGeometry(center, rx - thickness, ry - thickness));
                    return ring;
                }

                bool large = Math.Abs(sweep) > 180;
                var direction = sweep >= 0 ? SweepDirection.Clockwise : SweepDirection.Counterclockwise;
                var back = sweep >= 0 ? SweepDirection.Counterclockwise : SweepDirection.Clockwise;
                var figure = new PathFigure { StartPoint = PointAt(center, rx, ry, StartAngle) };
                figure.Segments.Add(new ArcSegment(PointAt(center, rx, ry, EndAngle), new Size(rx, ry), 0, large, direction, true));
                if (thickness > 0)
                {
                    double irx = rx - thickness, iry = ry - thickness;
                    figure.Segments.Add(new LineSegment(PointAt(center, irx, iry, EndAngle), true));
                    figure.Segments.Add(new ArcSegment(PointAt(center, irx, iry, StartAngle), new Size(irx, iry), 0, large, back, true));
                    figure.IsClosed = true;
                }
                return new PathGeometry(new[] { figure });
            }
        }

        private static Point PointAt(Point center, double rx, double ry, double degrees)
        {
            double radians = degrees * Math.PI / 180;
            return new Point(center.X + rx * Math.Sin(radians), center.Y - ry * Math.Cos(radians));
        }
    }
}
