// Stand-in for HelixToolkit.Wpf: a sphere shape.
using System.Windows;
using System.Windows.Media.Media3D;
using MeshBuilder = HelixToolkit.Geometry.MeshBuilder;

namespace HelixToolkit.Wpf;

public class SphereVisual3D : MeshElement3D
{
    public static readonly DependencyProperty CenterProperty = DependencyProperty.Register(
        nameof(Center), typeof(Point3D), typeof(SphereVisual3D), new UIPropertyMetadata(new Point3D(), GeometryChanged));

    public static readonly DependencyProperty RadiusProperty = DependencyProperty.Register(
        nameof(Radius), typeof(double), typeof(SphereVisual3D), new UIPropertyMetadata(1.0, GeometryChanged));

    public static readonly DependencyProperty ThetaDivProperty = DependencyProperty.Register(
        nameof(ThetaDiv), typeof(int), typeof(SphereVisual3D), new UIPropertyMetadata(60, GeometryChanged));

    public static readonly DependencyProperty PhiDivProperty = DependencyProperty.Register(
        nameof(PhiDiv), typeof(int), typeof(SphereVisual3D), new UIPropertyMetadata(30, GeometryChanged));

    public Point3D Center
    {
        get => (Point3D)GetValue(CenterProperty);
        set => SetValue(CenterProperty, value);
    }

    public double Radius
    {
        get => (double)GetValue(RadiusProperty);
        set => SetValue(RadiusProperty, value);
    }

    /// <summary>Divisions around the sphere.</summary>
    public int ThetaDiv
    {
        get => (int)GetValue(ThetaDivProperty);
        set => SetValue(ThetaDivProperty, value);
    }

    /// <summary>Divisions from pole to pole.</summary>
    public int PhiDiv
    {
        get => (int)GetValue(PhiDivProperty);
        set => SetValue(PhiDivProperty, value);
    }

    protected override MeshGeometry3D Tessellate()
    {
        var builder = new MeshBuilder(true, true);
        builder.AddSphere(Center.ToVector3(), (float)Radius, ThetaDiv, PhiDiv);
        return builder.ToMesh().ToWndMeshGeometry3D();
    }
}
