// Stand-in for HelixToolkit.Wpf: line segments between pairs of points (Points[0]-Points[1], Points[2]-Points[3], ...).
// The real visual draws them Thickness pixels wide whatever the camera; this stand-in does not follow the camera and
// draws each segment as a thin four-sided bar, ScreenSpaceUnit world units per pixel of Thickness. Changes to the
// point collection are gathered and the bars rebuilt once per dispatcher turn.
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows.Threading;
using MeshBuilder = HelixToolkit.Geometry.MeshBuilder;

namespace HelixToolkit.Wpf;

public class LinesVisual3D : ModelVisual3D
{
    /// <summary>World units drawn for one pixel of screen-space size.</summary>
    internal const double ScreenSpaceUnit = 0.001;

    public static readonly DependencyProperty ColorProperty = DependencyProperty.Register(
        nameof(Color), typeof(Color), typeof(LinesVisual3D), new UIPropertyMetadata(Colors.Black, ColorChanged));

    public static readonly DependencyProperty ThicknessProperty = DependencyProperty.Register(
        nameof(Thickness), typeof(double), typeof(LinesVisual3D), new UIPropertyMetadata(1.0, GeometryChanged));

    public static readonly DependencyProperty PointsProperty = DependencyProperty.Register(
        nameof(Points), typeof(Point3DCollection), typeof(LinesVisual3D), new UIPropertyMetadata(null, PointsChanged));

    private bool _updatePending;

    public LinesVisual3D()
    {
        Model = new GeometryModel3D { Material = new EmissiveMaterial(new SolidColorBrush(Color)) };
        Content = Model;
        Points = new Point3DCollection();
    }

    /// <summary>The model holding the segments' mesh and material.</summary>
    protected GeometryModel3D Model { get; }

    public Color Color
    {
        get => (Color)GetValue(ColorProperty);
        set => SetValue(ColorProperty, value);
    }

    /// <summary>Line width in pixels.</summary>
    public double Thickness
    {
        get => (double)GetValue(ThicknessProperty);
        set => SetValue(ThicknessProperty, value);
    }

    /// <summary>Segment end points, two per segment.</summary>
    public Point3DCollection Points
    {
        get => (Point3DCollection)GetValue(PointsProperty);
        set => SetValue(PointsProperty, value);
    }

    private static void ColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var visual = (LinesVisual3D)d;
        visual.Model.Material = new EmissiveMaterial(new SolidColorBrush(visual.Color));
    }

    private static void PointsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var visual = (LinesVisual3D)d;
        if (e.OldValue is Point3DCollection oldPoints && !oldPoints.IsFrozen)
        {
            oldPoints.Changed -= visual.OnPointsCollectionChanged;
        }
        if (e.NewValue is Point3DCollection newPoints && !newPoints.IsFrozen)
        {
            newPoints.Changed += visual.OnPointsCollectionChanged;
        }
        visual.UpdateGeometry();
    }

    private static void GeometryChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((LinesVisual3D)d).ScheduleUpdate();
    }

    private void OnPointsCollectionChanged(object sender, System.EventArgs e)
    {
        ScheduleUpdate();
    }

    private void ScheduleUpdate()
    {
        if (_updatePending)
        {
            return;
        }
        _updatePending = true;
        Dispatcher.BeginInvoke(DispatcherPriority.Render, new System.Action(UpdateGeometry));
    }

    private void UpdateGeometry()
    {
        _updatePending = false;
        var points = Points;
        if (Model == null || points == null || points.Count < 2)
        {
            Model?.SetValue(GeometryModel3D.GeometryProperty, null);
            return;
        }
        var builder = new MeshBuilder(true, false);
        var width = (float)(Thickness * ScreenSpaceUnit);
        for (int i = 0; i + 1 < points.Count; i += 2)
        {
            builder.AddCylinder(points[i].ToVector3(), points[i + 1].ToVector3(), width, 4, false, false);
        }
        Model.Geometry = builder.ToMesh().ToWndMeshGeometry3D();
    }
}
