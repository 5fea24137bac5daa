using System.ComponentModel;
using System.Windows;
using MelraLin.WpfFramework.Helpers;
using System.Windows.Controls;
using System.Windows.Media;

namespace MelraLin.WpfFramework.Decorators;

/// <summary>
/// A Decorator to show a very fast dropshadow around the control (size of the drop shadow can be changed).
/// </summary>
public class FastFakeShadow : Decorator
{
    /// <summary>
    /// Gets or sets the gradient used to draw the drop shadow.
    /// </summary>
    /// <value>The gradient for the drop shadow.</value>
    [Category("Common Properties")]
    public GradientStopCollection Gradient
    {
        get => (GradientStopCollection)GetValue(GradientProperty);
        set => SetValue(GradientProperty, value);
    }

    /// <summary>
    /// Gets or sets the distance the shadow should be drawn away from the element.
    /// </summary>
    /// <value>The distance of the drop shadow.</value>
    [Category("Common Properties")]
    [Description("Distance from centre")]
    public double ShadowDepth
    {
        get => (double)(GetValue(ShadowDepthProperty) ?? 0.0);
        set => SetValue(ShadowDepthProperty, value);
    }

    /// <summary>
    /// Gets or sets the size of the drop shadow.
    /// </summary>
    /// <value>The size of the drop shadow.</value>
    [Category("Common Properties")]
    [Description("Size of the drop shadow")]
    public double BlurRadius
    {
        get => (double)(GetValue(BlurRadiusProperty) ?? 0.0);
        set => SetValue(BlurRadiusProperty, value);
    }

    /// <summary>
    /// Get/sets the angle of the shadow.
    /// </summary>
    /// <value>The angle of the shadow.</value>
    [Category("Common Properties")]
    [Description("Angle of the shadow")]
    public int Direction
    {
        get => (int)(GetValue(DirectionProperty) ?? 0);
        set => SetValue(DirectionProperty, value);
    }

    /// <summary>
    /// The dependency property, will notify WPF to inherit the gradient from parent.
    /// </summary>
    public static readonly DependencyProperty GradientProperty = For<FastFakeShadow>.Register(
        v => v.Gradient,
        CreateGradient(Color.FromArgb(255, 0, 0, 0)),
        FrameworkPropertyMetadataOptions.Inherits);

    /// <summary>
    /// The dependency property, will notify WPF to inherit the shadow depth from parent.
    /// </summary>
    public static readonly DependencyProperty ShadowDepthProperty = For<FastFakeShadow>.Register(
        v => v.ShadowDepth,
        5.0,
        FrameworkPropertyMetadataOptions.Inherits,
        (o, e) =>
        {
            if (e.NewValue < 0) o.ShadowDepth = 0;
        });

    /// <summary>
    /// The dependency property, will notify WPF to inherit the blur radius from parent.
    /// </summary>
    public static readonly DependencyProperty BlurRadiusProperty = For<FastFakeShadow>.Register(
        v => v.BlurRadius,
        10.0,
        FrameworkPropertyMetadataOptions.Inherits,
        (o, e) =>
        {
            if (e.NewValue < 0) o.BlurRadius = 0;
        });

    /// <summary>
    /// The dependency property, will notify WPF to inherit the direction from parent.
    /// </summary>
    public static readonly DependencyProperty DirectionProperty = For<FastFakeShadow>.Register(
        v => v.Direction,
        315,
        FrameworkPropertyMetadataOptions.Inherits);

    /// <summary>
    /// Renders the visual.
    /// </summary>
    /// <param name="drawingContext">The <see cref="DrawingContext"/> used to render.</param>
    protected override void OnRender(DrawingContext drawingContext)
    {
        // Negative values are clamped again here because the change callbacks only correct them
        // after they were stored, and inherited values may bypass them.
        var shadowDepth = System.Math.Max(0, ShadowDepth);
        var blurRadius = System.Math.Max(BlurRadius, 0);
        // The extra 45 degrees pairs with the rotation below, so a Direction of 315 gives angle
        // 360 and an offset of (depth, depth), down and to the right.
        var angle = Direction + 45;

        // Create outer rect
        var outerRect = new Rect(new Point(0, 0), new Size(RenderSize.Width, RenderSize.Height));
        // The shadow extends past the element by the blur radius on every side, so a 100x50
        // element with radius 10 gives a 120x70 outer rect starting at (-10,-10).
        outerRect.Inflate(blurRadius, blurRadius);

        var gradient = Gradient;

        // Translate towards shadow
        var rad = angle * System.Math.PI / 180;
        // This is a rotation of the vector (depth, depth) by the angle, so the offset length is
        // depth times the square root of two, not depth.
        var xTransformShdw = shadowDepth * System.Math.Cos(rad) - shadowDepth * System.Math.Sin(rad);
        var yTransformShdw = shadowDepth * System.Math.Sin(rad) + shadowDepth * System.Math.Cos(rad);
        var transform = new TranslateTransform(xTransformShdw, yTransformShdw);
        // A pure translation keeps the size, so the translated rect differs from the outer rect
        // only in position.
        var translatedOuterRect = transform.TransformBounds(outerRect);

        // Define rectangles
        blurRadius *= 2;

        // The nine-slice layout needs the corners to fit; when the rect is smaller than two corner
        // widths the centre strips collapse to zero and the corners overlap.
        var innerWidth = System.Math.Max(translatedOuterRect.Width - (blurRadius * 2), 0);
        var innerHeight = System.Math.Max(translatedOuterRect.Height - (blurRadius * 2), 0);

        // The nine rectangles form a 3x3 grid: corner squares of the doubled radius, edge strips
        // between them and a solid centre.
        var topLeftRect = new Rect(new Point(translatedOuterRect.X, translatedOuterRect.Y), new Size(blurRadius, blurRadius));
        var topCentreRect = new Rect(new Point(translatedOuterRect.X + blurRadius, translatedOuterRect.Y), new Size(innerWidth, blurRadius));
        var topRightRect = new Rect(new Point(translatedOuterRect.Right - blurRadius, translatedOuterRect.Y), new Size(blurRadius, blurRadius));

        var rightTopRect = new Rect(new Point(translatedOuterRect.Right - blurRadius, translatedOuterRect.Y + blurRadius), new Size(blurRadius, innerHeight));
        var bottomRightRect = new Rect(new Point(translatedOuterRect.Right - blurRadius, translatedOuterRect.Bottom - blurRadius), new Size(blurRadius, blurRadius));

        var bottomCentreRect = new Rect(new Point(translatedOuterRect.X + blurRadius, translatedOuterRect.Bottom - blurRadius), new Size(innerWidth, blurRadius));
        var bottomLeftRect = new Rect(new Point(translatedOuterRect.X, translatedOuterRect.Bottom - blurRadius), new Size(blurRadius, blurRadius));

        var leftCentreRect = new Rect(new Point(translatedOuterRect.X, translatedOuterRect.Y + blurRadius), new Size(blurRadius, innerHeight));
        var centreRect = new Rect(new Point(translatedOuterRect.X + blurRadius, translatedOuterRect.Y + blurRadius), new Size(innerWidth, innerHeight));

        // The order here must match the brushes array, since each rectangle is drawn with the
        // brush at the same index.
        var rects = new[]
        {
                topLeftRect,
                topCentreRect,
                topRightRect,
                rightTopRect,
                bottomRightRect,
                bottomCentreRect,
                bottomLeftRect,
                leftCentreRect,
                centreRect
            };

        // Create Gradient Brushes 

        Brush topLeftBrush = new RadialGradientBrush(gradient) { Center = new Point(1, 1), GradientOrigin = new Point(1, 1), RadiusX = 1, RadiusY = 1 };
        // The linear brushes run from the inner edge outward so gradient offset 0, the opaque
        // stop, touches the centre rectangle.
        Brush topBrush = new LinearGradientBrush(gradient, 90) { StartPoint = new Point(0, 1), EndPoint = new Point(0, 0) };

        // Each radial brush centres on the corner that meets the centre rectangle, so the fade
        // radiates away from the element.
        Brush topRightBrush = new RadialGradientBrush(gradient) { Center = new Point(0, 1), GradientOrigin = new Point(0, 1), RadiusX = 1, RadiusY = 1 };
        Brush rightBrush = new LinearGradientBrush(gradient, 180) { StartPoint = new Point(0, 0), EndPoint = new Point(1, 0) };

        Brush bottomRightBrush = new RadialGradientBrush(gradient) { Center = new Point(0, 0), GradientOrigin = new Point(0, 0), RadiusX = 1, RadiusY = 1 };
        Brush bottomBrush = new LinearGradientBrush(gradient, 270) { StartPoint = new Point(0, 0), EndPoint = new Point(0, 1) };

        Brush bottomLeftBrush = new RadialGradientBrush(gradient) { Center = new Point(1, 0), GradientOrigin = new Point(1, 0), RadiusX = 1, RadiusY = 1 };
        Brush leftBrush = new LinearGradientBrush(gradient, 0) { StartPoint = new Point(1, 0), EndPoint = new Point(0, 0) };

        // The centre is filled with the first stop colour, so a Gradient with no stops would fail
        // here.
        Brush centreBrush = new SolidColorBrush(gradient[0].Color);

        var brushes = new[]
        {
                topLeftBrush, topBrush,
                topRightBrush, rightBrush,
                bottomRightBrush, bottomBrush,
                bottomLeftBrush, leftBrush,
                centreBrush
            };

        // Set up guideline to be pixel-pefect
        var xPositions = new[] { translatedOuterRect.X, translatedOuterRect.X + blurRadius, translatedOuterRect.Right - blurRadius, translatedOuterRect.Right };
        // Guidelines at the grid edges snap the seams to device pixels so no hairline gaps show
        // between neighbouring pieces.
        var yPositions = new[] { translatedOuterRect.Y, translatedOuterRect.Y + blurRadius, translatedOuterRect.Bottom - blurRadius, translatedOuterRect.Bottom };

        drawingContext.PushGuidelineSet(new GuidelineSet(xPositions, yPositions));

        // Draw the rectangles
        for (var i = 0; i < rects.Length; i++)
        {
            drawingContext.DrawRoundedRectangle(brushes[i], null, rects[i], 0, 0);
        }

        // Pop pixel perfect guidelines
        drawingContext.Pop();
    }

    /// <summary>
    /// Create a gradient with a strating colour.
    /// </summary>
    /// <param name="color">Color for gradient.</param>
    /// <returns>GradientStopCollection of the gradients.</returns>
    private static GradientStopCollection CreateGradient(Color color)
    {
        var gradient = new GradientStopCollection();

        var translucentColor = color;
        // Stops fall off from full alpha to zero by offset 0.9; with opaque black the alphas are
        // 255, 189, 97, 31, 6 and 0.
        translucentColor.A = color.A;
        gradient.Add(new GradientStop(color, 0.0));
        translucentColor.A = (byte)(0.74336 * color.A);
        gradient.Add(new GradientStop(translucentColor, 0.1));
        translucentColor.A = (byte)(0.38053 * color.A);
        gradient.Add(new GradientStop(translucentColor, 0.3));
        translucentColor.A = (byte)(0.12389 * color.A);
        gradient.Add(new GradientStop(translucentColor, 0.5));
        translucentColor.A = (byte)(0.02654 * color.A);
        gradient.Add(new GradientStop(translucentColor, 0.7));
        translucentColor.A = 0;
        gradient.Add(new GradientStop(translucentColor, 0.9));

        // The collection is frozen because it is shared as a default value across all instances
        // and threads.
        gradient.Freeze();

        return gradient;
    }
}
