/*
 * Draws a rectangle outline in 3D as four line segments. Position is one corner, and the sides run
 * along WidthDirection and against HeightDirection, scaled by Size. Any change to Position, Size
 * or either direction rebuilds the point list. LineColor swaps a frozen brush into the one
 * material the model keeps, and LineThickness is passed on to the base Thickness.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using HelixToolkit.Wpf;
using MelraLin.WpfFramework.Helpers;
using Point3D = System.Windows.Media.Media3D.Point3D;

namespace TelnoRen.ViewModel.Analysis.DataVisuals.PressureDistribution;

/// <summary>
/// A helix view rectangle with interaction capabilities
/// </summary>
public sealed class HelixRectangleVisual3D : LinesVisual3D
{
    #region Dependency Properties

    /// <summary>
    /// Shared by the LineColor default and the initial material brush, so the property and the
    /// drawn colour match before any colour is set.
    /// </summary>
    private static readonly Color DefaultColor = Colors.White;

    public static readonly DependencyProperty PositionProperty = For<HelixRectangleVisual3D>
        .Register(
            v => v.Position,
            default(Point3D),
            (v, _) => OnGeometryChanged(v));

    public static readonly DependencyProperty SizeProperty = For<HelixRectangleVisual3D>
        .Register(
            v => v.Size,
            new Size(0.01, 0.01),
            (v, _) => OnGeometryChanged(v));

    public static readonly DependencyProperty LineThicknessProperty = For<HelixRectangleVisual3D>
        .Register(
            v => v.LineThickness,
            0.01,
            OnLineThicknessChanged);

    public static readonly DependencyProperty LineColorProperty = For<HelixRectangleVisual3D>
        .Register(
            v => v.LineColor,
            DefaultColor,
            OnLineColorChanged);

    public static readonly DependencyProperty WidthDirectionProperty = For<HelixRectangleVisual3D>
        .Register(
            v => v.WidthDirection,
            new Vector3D(1, 0, 0),
            (v, _) => OnGeometryChanged(v));

    public static readonly DependencyProperty HeightDirectionProperty = For<HelixRectangleVisual3D>
        .Register(
            v => v.HeightDirection,
            new Vector3D(0, 1, 0),
            (v, _) => OnGeometryChanged(v));

    #endregion

    #region Properties

    /// <summary>
    /// Position of the rectangle's corner
    /// </summary>
    public Point3D Position
    {
        get => (Point3D)GetValue(PositionProperty);
        set => SetValue(PositionProperty, value);
    }

    /// <summary>
    /// Size of the rectangle
    /// </summary>
    public Size Size
    {
        get => (Size)GetValue(SizeProperty);
        set => SetValue(SizeProperty, value);
    }

    /// <summary>
    /// Line thickness of the rectangle
    /// </summary>
    public double LineThickness
    {
        get => (double)GetValue(LineThicknessProperty);
        set => SetValue(LineThicknessProperty, value);
    }

    /// <summary>
    /// Line color of the rectangle
    /// </summary>
    public Color LineColor
    {
        get => (Color)GetValue(LineColorProperty);
        set => SetValue(LineColorProperty, value);
    }

    /// <summary>
    /// Width direction vector
    /// </summary>
    public Vector3D WidthDirection
    {
        get => (Vector3D)GetValue(WidthDirectionProperty);
        set => SetValue(WidthDirectionProperty, value);
    }

    /// <summary>
    /// Height direction vector
    /// </summary>
    public Vector3D HeightDirection
    {
        get => (Vector3D)GetValue(HeightDirectionProperty);
        set => SetValue(HeightDirectionProperty, value);
    }

    #endregion

    /// <summary>
    /// The field initializer runs before the constructor body, so this material exists when it is
    /// assigned to Model. Colour changes replace its Brush, never the material itself.
    /// </summary>
    private readonly DiffuseMaterial _material = new DiffuseMaterial(new SolidColorBrush(DefaultColor));

    /// <summary>
    /// Constructor
    /// </summary>
    public HelixRectangleVisual3D()
    {
        Model.Material = _material;

        // Needed because the default property values do not raise their changed callbacks, so
        // without this call no outline would exist until a geometry property is set.
        CreateRectangleOutline();
    }

    private void CreateRectangleOutline()
    {
        UpdateLineGeometry();
    }

    /// <summary>
    /// Objects of any other type are ignored.
    /// </summary>
    private static void OnGeometryChanged(DependencyObject d)
    {
        if (d is HelixRectangleVisual3D visual)
        {
            visual.UpdateLineGeometry();
        }
    }

    /// <summary>
    /// Updates the line geometry with four line segments forming a rectangle
    /// </summary>
    private void UpdateLineGeometry()
    {
        var points = new Point3DCollection();

        // Calculate corners using width and height directions
        var widthVector = WidthDirection * Size.Width;
        // The direction vectors are not normalised, so their length scales the side:
        // WidthDirection (2,0,0) with Size.Width 0.5 gives a side of length 1.
        var heightVector = HeightDirection * Size.Height;

        var corner1 = Position;
        var corner2 = Position + widthVector;
        // With the defaults (Position at the origin, Size 0.01) the corners are (0,0,0),
        // (0.01,0,0), (0.01,-0.01,0) and (0,-0.01,0), so the rectangle extends toward
        // -HeightDirection from Position.
        var corner3 = Position + widthVector - heightVector;
        var corner4 = Position - heightVector;

        // Add rectangle outline as pairs of points for LineSegments
        points.Add(corner1); points.Add(corner2);  // bottom edge
        points.Add(corner2); points.Add(corner3);  // right edge
        points.Add(corner3); points.Add(corner4);  // top edge
        points.Add(corner4); points.Add(corner1);  // left edge

        // LinesVisual3D reads Points as consecutive pairs, one segment per pair, which is why each
        // corner is added twice and eight points make four edges.
        Points = points;
    }

    private static void OnLineColorChanged(HelixRectangleVisual3D visual, DependencyPropertyChangedEventArgs<Color> args)
    {
        // Skips rebuilding the brush when the colour value has not changed.
        if (args.OldValue == args.NewValue)
        {
            return;
        }

        // A new brush is built and frozen on each change, so a brush the material already holds is
        // never modified.
        var brush = new SolidColorBrush(args.NewValue);
        brush.Freeze();
        visual._material.Brush = brush;
    }

    private static void OnLineThicknessChanged(HelixRectangleVisual3D visual, DependencyPropertyChangedEventArgs<double> args)
    {
        // Changes smaller than 0.0001 are ignored. For example, going from 0.01 to 0.01005 leaves
        // Thickness as it was.
        if (Math.Abs(args.OldValue - args.NewValue) < 0.0001)
        {
            return;
        }

        visual.Thickness = args.NewValue;
    }
}
