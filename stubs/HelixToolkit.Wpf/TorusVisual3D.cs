// Stand-in for HelixToolkit.Wpf: a torus shape around the Z axis through the origin (placed by its Transform).
using System.Windows;
using System.Windows.Media.Media3D;
using MeshBuilder = HelixToolkit.Geometry.MeshBuilder;

namespace HelixToolkit.Wpf;

public class TorusVisual3D : MeshElement3D
{
    public static readonly DependencyProperty TorusDiameterProperty = DependencyProperty.Register(
        nameof(TorusDiameter), typeof(double), typeof(TorusVisual3D), new UIPropertyMetadata(3.0, GeometryChanged));

    public static readonly DependencyProperty TubeDiameterProperty = DependencyProperty.Register(
        nameof(TubeDiameter), typeof(double), typeof(TorusVisual3D), new UIPropertyMetadata(1.0, GeometryChanged));

    public static readonly DependencyProperty ThetaDivProperty = DependencyProperty.Register(
        nameof(ThetaDiv), typeof(int), typeof(TorusVisual3D), new UIPropertyMetadata(36, GeometryChanged));

    public static readonly DependencyProperty PhiDivProperty = DependencyProperty.Register(
        nameof(PhiDiv), typeof(int), typeof(TorusVisual3D), new UIPropertyMetadata(24, GeometryChanged));

    /// <summary>Diameter of the ring's centre line.</summary>
    public double TorusDiameter
    {
        get => (double)GetValue(TorusDiameterProperty);
        set => SetValue(TorusDiameterProperty, value);
    }

    /// <summary>Diameter of the tube.</summary>
    public double TubeDiameter
    {
        get => (double)GetValue(TubeDiameterProperty);
        set => SetValue(TubeDiameterProperty, value);
    }

    /// <summary>Divisions around the ring.</summary>
    public int ThetaDiv
    {
        get => (int)GetValue(ThetaDivProperty);
        set => SetValue(ThetaDivProperty, value);
    }

    /// <summary>Divisions around the tube.</summary>
    public int PhiDiv
    {
        get => (int)GetValue(PhiDivProperty);
        set => SetValue(PhiDivProperty, value);
    }

    protected override MeshGeometry3D Tessellate()
    {
        var builder = new MeshBuilder(true, true);
        builder.AddTorus((float)TorusDiameter, (float)TubeDiameter, ThetaDiv, PhiDiv);
        return builder.ToMesh().ToWndMeshGeometry3D();
    }
}
