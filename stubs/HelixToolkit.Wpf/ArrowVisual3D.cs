// Stand-in for HelixToolkit.Wpf: an arrow shape from Point1 to Point2 (shaft plus cone head).
using System.Windows;
using System.Windows.Media.Media3D;
using MeshBuilder = HelixToolkit.Geometry.MeshBuilder;

namespace HelixToolkit.Wpf;

public class ArrowVisual3D : MeshElement3D
{
    public static readonly DependencyProperty Point1Property = DependencyProperty.Register(
        nameof(Point1), typeof(Point3D), typeof(ArrowVisual3D), new UIPropertyMetadata(new Point3D(), GeometryChanged));

    public static readonly DependencyProperty Point2Property = DependencyProperty.Register(
        nameof(Point2), typeof(Point3D), typeof(ArrowVisual3D), new UIPropertyMetadata(new Point3D(0, 0, 10), GeometryChanged));

    public static readonly DependencyProperty DiameterProperty = DependencyProperty.Register(
        nameof(Diameter), typeof(double), typeof(ArrowVisual3D), new UIPropertyMetadata(1.0, GeometryChanged));

    public static readonly DependencyProperty HeadLengthProperty = DependencyProperty.Register(
        nameof(HeadLength), typeof(double), typeof(ArrowVisual3D), new UIPropertyMetadata(3.0, GeometryChanged));

    public static readonly DependencyProperty ThetaDivProperty = DependencyProperty.Register(
        nameof(ThetaDiv), typeof(int), typeof(ArrowVisual3D), new UIPropertyMetadata(36, GeometryChanged));

    /// <summary>The tail.</summary>
    public Point3D Point1
    {
        get => (Point3D)GetValue(Point1Property);
        set => SetValue(Point1Property, value);
    }

    /// <summary>The tip.</summary>
    public Point3D Point2
    {
        get => (Point3D)GetValue(Point2Property);
        set => SetValue(Point2Property, value);
    }

    /// <summary>Diameter of the shaft (the head is twice as wide).</summary>
    public double Diameter
    {
        get => (double)GetValue(DiameterProperty);
        set => SetValue(DiameterProperty, value);
    }

    /// <summary>Length of the head in shaft diameters.</summary>
    public double HeadLength
    {
        get => (double)GetValue(HeadLengthProperty);
        set => SetValue(HeadLengthProperty, value);
    }

    /// <summary>Divisions around the arrow.</summary>
    public int ThetaDiv
    {
        get => (int)GetValue(ThetaDivProperty);
        set => SetValue(ThetaDivProperty, value);
    }

    protected override MeshGeometry3D Tessellate()
    {
        var builder = new MeshBuilder(true, true);
        builder.AddArrow(Point1.ToVector3(), Point2.ToVector3(), (float)Diameter, (float)HeadLength, ThetaDiv);
        return builder.ToMesh().ToWndMeshGeometry3D();
    }
}
