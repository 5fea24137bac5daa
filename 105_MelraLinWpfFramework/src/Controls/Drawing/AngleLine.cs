/*
 * Draws a straight-line shape between two dependency-property points. Both points reuse the
 * LineGeometry start and end properties through AddOwner, and DefiningGeometry copies their
 * current values into one cached LineGeometry whenever WPF asks for the shape's geometry.
 */
using System.Windows;
using System.Windows.Media;

namespace MelraLin.WpfFramework.Controls.Drawing;

sealed class AngleLine : System.Windows.Shapes.Shape
{
    /// <summary>
    /// AddOwner registers this type under the LineGeometry property, with a (0,0) default and
    /// AffectsRender, so setting it causes a redraw.
    /// </summary>
    public static readonly System.Windows.DependencyProperty StartPointProperty = LineGeometry.StartPointProperty.AddOwner(
        typeof(AngleLine),
        new System.Windows.FrameworkPropertyMetadata(
                new Point(0, 0), 
                System.Windows.FrameworkPropertyMetadataOptions.AffectsRender
                )
            );
    
    /// <summary>
    /// Gets or sets start point of the line
    /// </summary>
    public Point StartPoint
    {
        get => (Point)(GetValue(StartPointProperty) ?? new Point());
        set => SetValue(StartPointProperty, value);
    }
    
    
    public static readonly System.Windows.DependencyProperty EndPointProperty = LineGeometry.EndPointProperty.AddOwner(
        typeof(AngleLine),
        new System.Windows.FrameworkPropertyMetadata(
            new Point(0, 0), 
            System.Windows.FrameworkPropertyMetadataOptions.AffectsRender
        )
    );
    
    /// <summary>
    /// Gets or sets end point of the line
    /// </summary>
    public Point EndPoint
    {
        get => (Point)(GetValue(EndPointProperty) ?? new Point());
        set => SetValue(EndPointProperty, value);
    }

    /// <summary>
    /// A single geometry instance is reused for every DefiningGeometry read.
    /// </summary>
    private readonly LineGeometry _linegeo = new LineGeometry();
    
    protected override System.Windows.Media.Geometry? DefiningGeometry
    {
        get
        {
            // The points are copied on each read so the returned geometry matches the latest
            // property values.
            _linegeo.StartPoint = StartPoint;
            _linegeo.EndPoint = EndPoint;
            return _linegeo;
        }
    }
}
