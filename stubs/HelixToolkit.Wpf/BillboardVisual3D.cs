// Stand-in for HelixToolkit.Wpf: a rectangle of Width x Height pixels showing Material, centred on Position. The real
// visual turns to face the camera; this stand-in does not follow the camera and lays the rectangle in the XY plane
// (facing +Z, back face painted too), LinesVisual3D.ScreenSpaceUnit world units per pixel.
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace HelixToolkit.Wpf;

public class BillboardVisual3D : ModelVisual3D
{
    public static readonly DependencyProperty PositionProperty = DependencyProperty.Register(
        nameof(Position), typeof(Point3D), typeof(BillboardVisual3D), new UIPropertyMetadata(new Point3D(), GeometryChanged));

    public static readonly DependencyProperty WidthProperty = DependencyProperty.Register(
        nameof(Width), typeof(double), typeof(BillboardVisual3D), new UIPropertyMetadata(10.0, GeometryChanged));

    public static readonly DependencyProperty HeightProperty = DependencyProperty.Register(
        nameof(Height), typeof(double), typeof(BillboardVisual3D), new UIPropertyMetadata(10.0, GeometryChanged));

    public static readonly DependencyProperty MaterialProperty = DependencyProperty.Register(
        nameof(Material), typeof(Material), typeof(BillboardVisual3D), new UIPropertyMetadata(null, MaterialChanged));

    public static readonly DependencyProperty IsRenderingProperty = DependencyProperty.Register(
        nameof(IsRendering), typeof(bool), typeof(BillboardVisual3D), new UIPropertyMetadata(true, GeometryChanged));

    public BillboardVisual3D()
    {
        Model = new GeometryModel3D();
        Content = Model;
        UpdateGeometry();
    }

    /// <summary>The model holding the rectangle and its material.</summary>
    protected GeometryModel3D Model { get; }

    /// <summary>Centre of the rectangle.</summary>
    public Point3D Position
    {
        get => (Point3D)GetValue(PositionProperty);
        set => SetValue(PositionProperty, value);
    }

    /// <summary>Width in pixels.</summary>
    public double Width
    {
        get => (double)GetValue(WidthProperty);
        set => SetValue(WidthProperty, value);
    }

    /// <summary>Height in pixels.</summary>
    public double Height
    {
        get => (double)GetValue(HeightProperty);
        set => SetValue(HeightProperty, value);
    }

    /// <summary>What the rectangle shows (its top-left corner at texture coordinate 0,0); null shows nothing.</summary>
    public Material Material
    {
        get => (Material)GetValue(MaterialProperty);
        set => SetValue(MaterialProperty, value);
    }

    /// <summary>Whether the billboard is drawn; while false it has no geometry.</summary>
    public bool IsRendering
    {
        get => (bool)GetValue(IsRenderingProperty);
        set => SetValue(IsRenderingProperty, value);
    }

    private static void GeometryChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((BillboardVisual3D)d).UpdateGeometry();
    }

    private static void MaterialChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var visual = (BillboardVisual3D)d;
        visual.Model.Material = visual.Material;
        visual.Model.BackMaterial = visual.Material;
    }

    private void UpdateGeometry()
    {
        if (Model == null)
        {
            return;
        }
        if (!IsRendering)
        {
            Model.Geometry = null;
            return;
        }
        var p = Position;
        double halfWidth = Width * LinesVisual3D.ScreenSpaceUnit / 2, halfHeight = Height * LinesVisual3D.ScreenSpaceUnit / 2;
        var mesh = new MeshGeometry3D
        {
            Positions = new Point3DCollection
            {
                new Point3D(p.X - halfWidth, p.Y - halfHeight, p.Z),
                new Point3D(p.X + halfWidth, p.Y - halfHeight, p.Z),
                new Point3D(p.X + halfWidth, p.Y + halfHeight, p.Z),
                new Point3D(p.X - halfWidth, p.Y + halfHeight, p.Z)
            },
            TextureCoordinates = new PointCollection { new Point(0, 1), new Point(1, 1), new Point(1, 0), new Point(0, 0) },
            TriangleIndices = new Int32Collection { 0, 1, 2, 0, 2, 3 }
        };
        mesh.Freeze();
        Model.Geometry = mesh;
    }
}
