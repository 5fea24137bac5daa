// Stand-in for HelixToolkit.Wpf: the coordinate-system marker of a viewport, three unit-length
// axis bars (X red, Y green, Z blue) from the origin.
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace HelixToolkit.Wpf;

/// <summary>
/// Shows the X, Y and Z axes at the origin.
/// </summary>
public class CoordinateSystemVisual3D : ModelVisual3D
{
    public CoordinateSystemVisual3D()
    {
        var axes = new Model3DGroup();
        axes.Children.Add(Bar(new Vector3D(1, 0, 0), Colors.Red));
        axes.Children.Add(Bar(new Vector3D(0, 1, 0), Colors.Green));
        axes.Children.Add(Bar(new Vector3D(0, 0, 1), Colors.Blue));
        Content = axes;
    }

    private static GeometryModel3D Bar(Vector3D axis, Color color)
    {
        const double half = 0.02;
        // Box from the origin along the axis, half-width `half` across it.
        var min = new Point3D(axis.X > 0 ? 0 : -half, axis.Y > 0 ? 0 : -half, axis.Z > 0 ? 0 : -half);
        var max = new Point3D(axis.X > 0 ? 1 : half, axis.Y > 0 ? 1 : half, axis.Z > 0 ? 1 : half);
        var mesh = new MeshGeometry3D();
        for (int i = 0; i < 8; i++)
        {
            mesh.Positions.Add(new Point3D((i & 1) == 0 ? min.X : max.X, (i & 2) == 0 ? min.Y : max.Y, (i & 4) == 0 ? min.Z : max.Z));
        }
        int[] faces = { 0, 2, 1, 1, 2, 3, 4, 5, 6, 5, 7, 6, 0, 1, 4, 1, 5, 4, 2, 6, 3, 3, 6, 7, 0, 4, 2, 2, 4, 6, 1, 3, 5, 3, 7, 5 };
        foreach (var index in faces)
        {
            mesh.TriangleIndices.Add(index);
        }
        return new GeometryModel3D(mesh, new DiffuseMaterial(new SolidColorBrush(color)));
    }
}
