// Stand-in for HelixToolkit.Wpf: projects points of a viewport's 3D world onto the viewport's 2D surface through its
// camera (perspective, orthographic or matrix camera, with the camera's own transform).
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Media3D;

namespace HelixToolkit.Wpf;

public static class Viewport3DHelper
{
    /// <summary>
    /// The point of the viewport (in its own coordinates, origin top-left) where <paramref name="point"/> is drawn;
    /// (NaN, NaN) when the viewport has no camera or size, or the point lies behind a perspective camera.
    /// </summary>
    public static Point Point3DtoPoint2D(Viewport3D viewport, Point3D point)
    {
        var invalid = new Point(double.NaN, double.NaN);
        double width = viewport.ActualWidth, height = viewport.ActualHeight;
        if (viewport.Camera == null || width <= 0 || height <= 0)
        {
            return invalid;
        }
        double aspect = width / height;
        Point3D ndc;
        if (viewport.Camera is MatrixCamera matrixCamera)
        {
            var m = matrixCamera.ViewMatrix * matrixCamera.ProjectionMatrix;
            var p = m.Transform(new Point4D(point.X, point.Y, point.Z, 1));
            if (p.W <= 0)
            {
                return invalid;
            }
            ndc = new Point3D(p.X / p.W, p.Y / p.W, p.Z / p.W);
        }
        else if (viewport.Camera is ProjectionCamera camera)
        {
            var position = camera.Position;
            var look = camera.LookDirection;
            var up = camera.UpDirection;
            if (camera.Transform != null && !camera.Transform.Value.IsIdentity)
            {
                var t = camera.Transform.Value;
                position = t.Transform(position);
                look = t.Transform(look);
                up = t.Transform(up);
            }
            // Camera frame: z backwards (against the look direction), x to the right, y up.
            var zAxis = -look;
            zAxis.Normalize();
            var xAxis = Vector3D.CrossProduct(up, zAxis);
            xAxis.Normalize();
            var yAxis = Vector3D.CrossProduct(zAxis, xAxis);
            var v = point - position;
            double x = Vector3D.DotProduct(v, xAxis), y = Vector3D.DotProduct(v, yAxis), z = Vector3D.DotProduct(v, zAxis);
            if (camera is PerspectiveCamera perspective)
            {
                if (-z <= 0)
                {
                    return invalid;
                }
                // FieldOfView is the horizontal angle.
                double xScale = 1 / Math.Tan(perspective.FieldOfView * Math.PI / 360);
                ndc = new Point3D(xScale * x / -z, xScale * aspect * y / -z, 0);
            }
            else if (camera is OrthographicCamera orthographic)
            {
                double halfWidth = orthographic.Width / 2;
                ndc = new Point3D(x / halfWidth, y * aspect / halfWidth, 0);
            }
            else
            {
                return invalid;
            }
        }
        else
        {
            return invalid;
        }
        return new Point((ndc.X + 1) / 2 * width, (1 - ndc.Y) / 2 * height);
    }
}
