// Stand-in for HelixToolkit.Wpf: a tube along a path of points. The path is read when the Path property is set
// (callers assign a new collection to change it).
using System.Collections.Generic;
using System.Numerics;
using System.Windows;
using System.Windows.Media.Media3D;
using MeshBuilder = HelixToolkit.Geometry.MeshBuilder;

namespace HelixToolkit.Wpf;

/// <summary>
/// A tube of one fixed Diameter along Path, built directly with MeshBuilder.AddTube. In
/// HelixToolkit, TubeVisual3D derives from ExtrudedVisual3D and has further properties such as
/// Diameters, Section and AddCaps; this stub derives straight from MeshElement3D and has none of
/// them.
/// </summary>
public class TubeVisual3D : MeshElement3D
{
    public static readonly DependencyProperty PathProperty = DependencyProperty.Register(
        nameof(Path), typeof(Point3DCollection), typeof(TubeVisual3D), new UIPropertyMetadata(null, GeometryChanged));

    public static readonly DependencyProperty DiameterProperty = DependencyProperty.Register(
        nameof(Diameter), typeof(double), typeof(TubeVisual3D), new UIPropertyMetadata(1.0, GeometryChanged));

    public static readonly DependencyProperty ThetaDivProperty = DependencyProperty.Register(
        nameof(ThetaDiv), typeof(int), typeof(TubeVisual3D), new UIPropertyMetadata(36, GeometryChanged));

    public static readonly DependencyProperty IsPathClosedProperty = DependencyProperty.Register(
        nameof(IsPathClosed), typeof(bool), typeof(TubeVisual3D), new UIPropertyMetadata(false, GeometryChanged));

    public Point3DCollection Path
    {
        get => (Point3DCollection)GetValue(PathProperty);
        set => SetValue(PathProperty, value);
    }

    public double Diameter
    {
        get => (double)GetValue(DiameterProperty);
        set => SetValue(DiameterProperty, value);
    }

    /// <summary>Divisions around the tube.</summary>
    public int ThetaDiv
    {
        get => (int)GetValue(ThetaDivProperty);
        set => SetValue(ThetaDivProperty, value);
    }

    /// <summary>Whether the tube joins the path's last point back to its first.</summary>
    public bool IsPathClosed
    {
        get => (bool)GetValue(IsPathClosedProperty);
        set => SetValue(IsPathClosedProperty, value);
    }

    protected override MeshGeometry3D Tessellate()
    {
        var path = Path;
        if (path == null || path.Count < 2)
        {
            return null;
        }
        var points = new List<Vector3>(path.Count);
        foreach (var p in path)
        {
            points.Add(p.ToVector3());
        }
        var builder = new MeshBuilder(true, true);
        builder.AddTube(points, (float)Diameter, ThetaDiv, IsPathClosed);
        return builder.ToMesh().ToWndMeshGeometry3D();
    }
}
