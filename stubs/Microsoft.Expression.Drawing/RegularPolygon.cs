// Stand-in for Microsoft.Expression.Drawing (Blend SDK): a plain regular pentagon that fits the shape's bounds,
// its first corner at the top.
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Microsoft.Expression.Shapes
{
    public class RegularPolygon : Shape
    {
        /// <summary>
        /// The corner count is fixed at five here, while the Blend SDK class reads it from a
        /// settable PointCount property.
        /// </summary>
        private const int PointCount = 5;

        protected override Geometry DefiningGeometry
        {
            get
            {
                double width = ActualWidth, height = ActualHeight;
                if (width <= 0 || height <= 0)
                    return Geometry.Empty;
                var figure = new PathFigure { IsClosed = true, IsFilled = true };
                for (int i = 0; i < PointCount; i++)
                {
                    double angle = 2 * Math.PI * i / PointCount;
                    var point = new Point(width / 2 + width / 2 * Math.Sin(angle), height / 2 - height / 2 * Math.Cos(angle));
                    if (i == 0)
                        figure.StartPoint = point;
                    else
                        figure.Segments.Add(new LineSegment(point, true));
                }
                return new PathGeometry(new[] { figure });
            }
        }
    }
}
