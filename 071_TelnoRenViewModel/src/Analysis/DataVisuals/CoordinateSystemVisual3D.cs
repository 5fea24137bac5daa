/*
 * Draws a small 3D axis marker: three colored arrows, a white text label just past each arrow tip,
 * and a faint black sphere behind them. The constructor builds all of these as child visuals.
 * Changes to scale, axis directions, colors or camera angle rebuild every axis through UpdateAxes,
 * but only after EndInit has cleared the initializing flag, which starts true. Position works
 * separately and only moves the whole marker with a translation. Sizes follow power curves of
 * Scale, so doubling Scale enlarges the arrows far less than the label text.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using HelixToolkit.Wpf;
using MelraLin.MotionCatalyst.DomainModel.Video;

namespace TelnoRen.ViewModel.Analysis.DataVisuals;

/// <summary>
/// Renders a basic 3D coordinate system visualization in HelixViewport3D.
/// X-Axis: Red
/// Y-Axis: Green
/// Z-Axis: Blue
/// </summary>
public sealed class CoordinateSystemVisual3D : ModelVisual3D, ISupportInitialize
{
    // Dependency Properties
    public static readonly DependencyProperty ScaleProperty =
        DependencyProperty.Register("Scale", typeof(double), typeof(CoordinateSystemVisual3D), new PropertyMetadata(1.0, OnScaleChanged));

    public static readonly DependencyProperty XAxisDirectionProperty =
        DependencyProperty.Register("XAxisDirection", typeof(Vector3D), typeof(CoordinateSystemVisual3D), new PropertyMetadata(new Vector3D(1, 0, 0), OnAxisDirectionChanged));

    public static readonly DependencyProperty YAxisDirectionProperty =
        DependencyProperty.Register("YAxisDirection", typeof(Vector3D), typeof(CoordinateSystemVisual3D), new PropertyMetadata(new Vector3D(0, 1, 0), OnAxisDirectionChanged));

    public static readonly DependencyProperty ZAxisDirectionProperty =
        DependencyProperty.Register("ZAxisDirection", typeof(Vector3D), typeof(CoordinateSystemVisual3D), new PropertyMetadata(new Vector3D(0, 0, 1), OnAxisDirectionChanged));

    public static readonly DependencyProperty XAxisColorProperty =
        DependencyProperty.Register("XAxisColor", typeof(Color), typeof(CoordinateSystemVisual3D), new PropertyMetadata(Colors.Red, OnAxisColorChanged));

    public static readonly DependencyProperty YAxisColorProperty =
        DependencyProperty.Register("YAxisColor", typeof(Color), typeof(CoordinateSystemVisual3D), new PropertyMetadata(Colors.Green, OnAxisColorChanged));

    public static readonly DependencyProperty ZAxisColorProperty =
        DependencyProperty.Register("ZAxisColor", typeof(Color), typeof(CoordinateSystemVisual3D), new PropertyMetadata(Colors.Blue, OnAxisColorChanged));

    /// <summary>
    /// Shared by every instance: a black brush at 10% opacity, used on both faces of the background
    /// sphere so it shows as a faint shade from inside or outside.
    /// </summary>
    private static readonly SolidColorBrush BackgroundBrush = new(Colors.Black) { Opacity = 0.1 };
    private static readonly DiffuseMaterial BackgroundMaterial = new(BackgroundBrush);

    /// <summary>
    /// Distance from the center where each arrow starts, and also the arrow diameter at Scale 1, so
    /// the three arrow tails do not touch at the center.
    /// </summary>
    private const double ArrowBaseDistance = 0.012;

    public static readonly DependencyProperty PositionProperty =
        DependencyProperty.Register("Position", typeof(Point3D), typeof(CoordinateSystemVisual3D), new PropertyMetadata(new Point3D(0, 0, 0), OnPositionChanged));

    public static readonly DependencyProperty CameraAngleProperty =
        DependencyProperty.Register(nameof(CameraAngle), typeof(CameraAngleEnum), typeof(CoordinateSystemVisual3D), new PropertyMetadata(default(CameraAngleEnum), OnCameraAngleChanged));

    private readonly ArrowVisual3D _xArrow;
    private readonly ArrowVisual3D _yArrow;
    private readonly ArrowVisual3D _zArrow;

    private readonly BillboardTextVisual3D _xLabel;
    private readonly BillboardTextVisual3D _yLabel;
    private readonly BillboardTextVisual3D _zLabel;

    private readonly SphereVisual3D _background;

    public CoordinateSystemVisual3D()
    {
        _xArrow = new ArrowVisual3D();
        _yArrow = new ArrowVisual3D();
        _zArrow = new ArrowVisual3D();

        _xLabel = new BillboardTextVisual3D { Text = "X" };
        _yLabel = new BillboardTextVisual3D { Text = "Y" };
        _zLabel = new BillboardTextVisual3D { Text = "Z" };

        Children.Add(_xArrow);
        Children.Add(_yArrow);
        Children.Add(_zArrow);

        Children.Add(_xLabel);
        Children.Add(_yLabel);
        Children.Add(_zLabel);

        // At construction Scale still has its default of 1.0, so this radius is 1.5 until the
        // first UpdateAxes replaces it. The sphere is added after the arrows and labels.
        _background = new SphereVisual3D
        {
            ThetaDiv = 10,
            PhiDiv = 6,
            Radius = Scale * 1.5,
            Material = BackgroundMaterial,
            BackMaterial = BackgroundMaterial,
            Center = new Point3D(0, 0, 0)
        };
        Children.Add(_background);
    }

    /// <summary>
    /// Lays out the three axes one after another; each call also sets the background sphere to the
    /// same scaled radius.
    /// </summary>
    private void UpdateAxes()
    {
        UpdateAxis(_xArrow, _xLabel, XAxisDirection, XAxisColor);
        UpdateAxis(_yArrow, _yLabel, YAxisDirection, YAxisColor);
        UpdateAxis(_zArrow, _zLabel, ZAxisDirection, ZAxisColor);
    }

    private void UpdateAxis(ArrowVisual3D arrow, BillboardTextVisual3D label, Vector3D direction, Color color)
    {
        // Only the direction counts, not the length: (0, 0, 5) draws the same arrow as (0, 0, 1).
        // A zero vector cannot be normalized and gives non-numeric points.
        Vector3D normalized = direction;
        normalized.Normalize();

        SolidColorBrush colorBrush = new(color);

        // Scale based on `Scale`
        double length = ApplyScaling(0.1, 0.2);
        // The tip lies 0.1 × Scale^0.2 along the axis: Scale 1 gives 0.1 and Scale 32 gives 0.2,
        // so the arrows grow slowly with Scale.
        Point3D end = new(normalized.X * length, normalized.Y * length, normalized.Z * length);

        arrow.Point1 = new Point3D(normalized.X * ArrowBaseDistance, normalized.Y * ArrowBaseDistance, normalized.Z * ArrowBaseDistance);
        arrow.Point2 = end;
        arrow.Material = new DiffuseMaterial(colorBrush);
        // Diameter is 0.012 × Scale^0.25, so Scale 16 gives 0.024.
        arrow.Diameter = ApplyScaling(ArrowBaseDistance, 0.25);
        arrow.ThetaDiv = 10;

        // Text grows faster than the arrows: 12 × Scale^1.4 gives 12 at Scale 1 and about 31.7 at
        // Scale 2.
        label.FontSize = ApplyScaling(12, 1.4);
        label.Foreground = Brushes.White;
        // Emissive material keeps the white text readable whatever the scene lighting.
        label.MaterialType = MaterialType.Emissive;

        // The label sits 20% beyond the tip in the same direction, e.g. tip (0, 0, 0.1) puts it at
        // (0, 0, 0.12).
        label.Position = new Point3D(arrow.Point2.X * 1.2, arrow.Point2.Y * 1.2, arrow.Point2.Z * 1.2);

        // Radius is 0.15 × Scale^0.2, larger than both the 0.1 × Scale^0.2 arrow length and the
        // 0.12 × Scale^0.2 label distance, so arrows and labels lie inside the sphere.
        _background.Radius = ApplyScaling(0.15, 0.2);
        _background.Material = BackgroundMaterial;
        _background.BackMaterial = BackgroundMaterial;
    }

    public double Scale
    {
        get => (double)GetValue(ScaleProperty);
        set => SetValue(ScaleProperty, value);
    }

    private static void OnScaleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // Ignored while initializing; EndInit does the first layout.
        if (d is CoordinateSystemVisual3D grid)
            if (!grid._isInitializing)
                grid.UpdateAxes();
    }

    /// <summary>
    /// Returns baseMultiplier × Scale^scalingExponent. Scale 1 leaves baseMultiplier unchanged,
    /// Scale 0 shrinks the size to zero, and a negative Scale gives NaN with these fractional
    /// exponents.
    /// </summary>
    private double ApplyScaling(double baseMultiplier, double scalingExponent)
    {
        return Math.Pow(Scale, scalingExponent) * baseMultiplier;
    }

    public Vector3D XAxisDirection
    {
        get => (Vector3D)GetValue(XAxisDirectionProperty);
        set => SetValue(XAxisDirectionProperty, value);
    }

    public Vector3D YAxisDirection
    {
        get => (Vector3D)GetValue(YAxisDirectionProperty);
        set => SetValue(YAxisDirectionProperty, value);
    }

    public Vector3D ZAxisDirection
    {
        get => (Vector3D)GetValue(ZAxisDirectionProperty);
        set => SetValue(ZAxisDirectionProperty, value);
    }

    private static void OnAxisDirectionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is CoordinateSystemVisual3D grid)
            if (!grid._isInitializing)
                grid.UpdateAxes();
    }

    public Color XAxisColor
    {
        get => (Color)GetValue(XAxisColorProperty);
        set => SetValue(XAxisColorProperty, value);
    }

    public Color YAxisColor
    {
        get => (Color)GetValue(YAxisColorProperty);
        set => SetValue(YAxisColorProperty, value);
    }

    public Color ZAxisColor
    {
        get => (Color)GetValue(ZAxisColorProperty);
        set => SetValue(ZAxisColorProperty, value);
    }

    private static void OnAxisColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is CoordinateSystemVisual3D grid)
            if (!grid._isInitializing)
                grid.UpdateAxes();
    }

    public Point3D Position
    {
        get => (Point3D)GetValue(PositionProperty);
        set => SetValue(PositionProperty, value);
    }

    /// <summary>
    /// Takes effect at once, even during initialization, and overwrites this visual's Transform; it
    /// needs no axis rebuild.
    /// </summary>
    private static void OnPositionChanged(DependencyObject d, DependencyPropertyChangedEventArgs args)
    {
        if (d is not CoordinateSystemVisual3D grid)
            return;

        var newPoint = (Point3D)args.NewValue;
        grid.Transform = new TranslateTransform3D(newPoint.X, newPoint.Y, newPoint.Z);
    }

    public CameraAngleEnum CameraAngle
    {
        get => (CameraAngleEnum)GetValue(CameraAngleProperty);
        set => SetValue(CameraAngleProperty, value);
    }

    private static void OnCameraAngleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is CoordinateSystemVisual3D grid)
            if (!grid._isInitializing)
                grid.UpdateAxes();
    }

    /// <summary>
    /// Starts true, so values set before EndInit do not cause repeated rebuilds; XAML loading calls
    /// BeginInit and EndInit around setting attributes. A marker created in code without calling
    /// EndInit never lays out its axes.
    /// </summary>
    private bool _isInitializing = true;
    public void BeginInit()
    {
        _isInitializing = true;
    }
    public void EndInit()
    {
        _isInitializing = false;

        // One rebuild, once every property has its final value.
        UpdateAxes();
    }
}
