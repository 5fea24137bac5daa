// Stand-in for Microsoft.Expression.Drawing (Blend SDK): a plain arc shape, the quarter of the ellipse that fits
// the shape's bounds from its top (0 degrees) clockwise to its right (90 degrees).
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Microsoft.Expression.Shapes
{
    public class Arc : Shape
    {
        protected override Geometry DefiningGeometry
        {
            get
            {
                double width = ActualWidth, height = ActualHeight;
                if (width <= 0 || height <= 0)
                    return Geometry.Empty;
                var figure = new PathFigure { StartPoint = new Point(width / 2, 0) };
                figure.Segments.Add(new ArcSegment(new Point(width, height / 2), new Size(width / 2, height / 2), 0, false, SweepDirection.Clockwise, true));
                return new PathGeometry(new[] { figure });
            }
        }
    }
}
