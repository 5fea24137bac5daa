using System.Windows;
using System.Windows.Media.Media3D;
using HelixToolkit.Wpf;

namespace TelnoRen.ViewModel.Analysis.DataVisuals.MotionCapture.Custom3DVisuals;

/// <summary>
/// Line visual that extends the line between two points in both directions
/// </summary>
public class ExtendedLineVisual3D : LinesVisual3D
{
    /// <summary>
    /// Point1, Point2 and ExtensionLength all recompute the line, so setting them one at a time
    /// rebuilds it up to three times unless StartEdit is used.
    /// </summary>
    public static readonly DependencyProperty Point1Property = DependencyProperty
        .Register(nameof(Point1), typeof(Point3D), typeof(ExtendedLineVisual3D),
            new UIPropertyMetadata(new Point3D(), (o, e) => ((ExtendedLineVisual3D)o).SelectedPointsChanged()));

    public static readonly DependencyProperty Point2Property = DependencyProperty
        .Register(nameof(Point2), typeof(Point3D), typeof(ExtendedLineVisual3D), 
            new UIPropertyMetadata(new Point3D(), (o, e) => ((ExtendedLineVisual3D)o).SelectedPointsChanged()));

    public static readonly DependencyProperty ExtensionLengthProperty = DependencyProperty
        .Register(nameof(ExtensionLength), typeof(double), typeof(ExtendedLineVisual3D),
            new UIPropertyMetadata(0.0, (o, e) => ((ExtendedLineVisual3D)o).SelectedPointsChanged())); 

    private bool _isEditing;

    /// <summary>
    /// The first point of the line
    /// </summary>
    public Point3D Point1
    {
        get => (Point3D) GetValue(Point1Property);
        set => SetValue(Point1Property, value);
    }

    /// <summary>
    /// The second point of the line
    /// </summary>
    public Point3D Point2
    {
        get => (Point3D) GetValue(Point2Property);
        set => SetValue(Point2Property, value);
    }

    /// <summary>
    /// The amount the line is extended. The line is extended in both directions
    /// </summary>
    public double ExtensionLength
    {
        get => (double) GetValue(ExtensionLengthProperty);
        set => SetValue(ExtensionLengthProperty, value);
    }

    /// <summary>
    /// Between StartEdit and EndEdit, point changes are recorded but the line is not rebuilt;
    /// EndEdit performs the single rebuild.
    /// </summary>
    public void StartEdit()
    {
        _isEditing = true;
    }

    public void EndEdit()
    {
        _isEditing = false;
        SelectedPointsChanged();
    }

    /// <summary>
    /// Called when selected points change and updates the points in the line
    /// </summary>
    protected virtual void SelectedPointsChanged()
    {
        if (_isEditing)
            return;

        var points = ExtendLine(Point1, Point2, ExtensionLength);
        // A new collection is assigned rather than mutating Points in place, so LinesVisual3D is
        // notified through its own property.
        Points = new Point3DCollection(points);
    }

    /// <summary>
    /// Extends the line in both directions by half the specified length on each side.
    /// </summary>
    /// <param name="p1">The starting point of the line.</param>
    /// <param name="p2">The ending point of the line.</param>
    /// <param name="length">The total length by which to extend the line.</param>
    /// <returns>An array containing the extended line points.</returns>
    private static Point3D[] ExtendLine(Point3D p1, Point3D p2, double length)
    {
        var direction = p2 - p1;
        var magnitude = Math.Sqrt(direction.X * direction.X +
                                  direction.Y * direction.Y +
                                  direction.Z * direction.Z);
        // When p1 equals p2 the magnitude is zero, so every component becomes NaN and so do both
        // returned points.
        direction = new Vector3D(direction.X / magnitude,
                                 direction.Y / magnitude,
                                 direction.Z / magnitude);

        var newP1 = p1 - direction * length / 2;
        var newP2 = p2 + direction * length / 2;
        return new[] { newP1, newP2 };
    }
    
}
