/*
 * Draws pose key points and person bounding boxes as an overlay into one DrawingVisual child
 * hosted by this element. Changes to any dependency property, to the items of either bound
 * collection, or to the control's size call InvalidateVisual, and WPF then calls OnRender, which
 * calls RenderVisuals to redraw the whole overlay. Every coordinate passes through the same
 * TransformPoint call using OverlayRotation, IsMirrored and IsFlipped, so the drawn shapes and the
 * mouse hit tests that drive the tooltip stay aligned. Colours come from static frozen brush and
 * pen tables indexed by score percent from 0 to 100.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture.Person;
using MelraLin.WpfFramework.Helpers;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.MotionCapture;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture;

namespace MotionCatalyst.Present.UserControls.Analysis.DataVisuals.MotionCapture;

/// <summary>
/// A custom WPF control that renders pose key points and person bounding boxes using DrawingVisual for high-performance rendering.
/// Hosts a visual child for drawing on top of video content.
/// </summary>
public sealed class MotionCaptureVisualHostControl : FrameworkElement
{
    /// <summary>
    /// When the collection is replaced, the CollectionChanged handler moves from the old instance
    /// to the new one, so adding or removing items also triggers a redraw, not only assigning a new
    /// collection.
    /// </summary>
    public static readonly DependencyProperty DebugBoundingBoxProperty =
        For<MotionCaptureVisualHostControl>.Register(x => x.DebugBoundingBox, null,
            (d, e) =>
            {
                d.SubscribeToCollectionChanged(e.OldValue, e.NewValue);
                d.InvalidateVisual();
            });

    /// <summary>
    /// Handled the same way as DebugBoundingBox, so in-place changes to the key point list also
    /// cause a redraw.
    /// </summary>
    public static readonly DependencyProperty DebugKeyPointsProperty =
        For<MotionCaptureVisualHostControl>.Register(x => x.DebugKeyPoints, null,
            (d, e) =>
            {
                d.SubscribeToCollectionChanged(e.OldValue, e.NewValue);
                d.InvalidateVisual();
            });

    /// <summary>
    /// The display flags and transform properties below only invalidate the visual.
    /// ShowPersonBoundingBoxDashed defaults to true, the other flags default to false, and
    /// OverlayRotation defaults to 0.
    /// </summary>
    public static readonly DependencyProperty ShowPersonBoundingBoxMaxScoreProperty =
        For<MotionCaptureVisualHostControl>.Register(x => x.ShowPersonBoundingBoxMaxScore, false,
            (d, _) => d.InvalidateVisual());

    public static readonly DependencyProperty ShowPersonBoundingBoxDashedProperty =
        For<MotionCaptureVisualHostControl>.Register(x => x.ShowPersonBoundingBoxDashed, true,
            (d, _) => d.InvalidateVisual());

    public static readonly DependencyProperty ShowPersonBoundingBoxProperty =
        For<MotionCaptureVisualHostControl>.Register(x => x.ShowPersonBoundingBox, false,
            (d, _) => d.InvalidateVisual());

    public static readonly DependencyProperty ShowPoseKeyPointNameProperty =
        For<MotionCaptureVisualHostControl>.Register(x => x.ShowPoseKeyPointName, false,
            (d, _) => d.InvalidateVisual());

    public static readonly DependencyProperty ShowPoseKeyPointProperty =
        For<MotionCaptureVisualHostControl>.Register(x => x.ShowPoseKeyPoint, false,
            (d, _) => d.InvalidateVisual());

    public static readonly DependencyProperty ShowPoseKeyPointScoreProperty =
        For<MotionCaptureVisualHostControl>.Register(x => x.ShowPoseKeyPointScore, false,
            (d, _) => d.InvalidateVisual());

    public static readonly DependencyProperty OverlayRotationProperty =
        For<MotionCaptureVisualHostControl>.Register(x => x.OverlayRotation, 0.0,
            (d, _) => d.InvalidateVisual());

    public static readonly DependencyProperty IsMirroredProperty =
        For<MotionCaptureVisualHostControl>.Register(x => x.IsMirrored, false,
            (d, _) => d.InvalidateVisual());

    public static readonly DependencyProperty IsFlippedProperty =
        For<MotionCaptureVisualHostControl>.Register(x => x.IsFlipped, false,
            (d, _) => d.InvalidateVisual());


    /// <summary>
    /// A white one-unit outline drawn around every key point dot; it is frozen in the static
    /// constructor.
    /// </summary>
    private static readonly Pen EllipseBorderPen = new(Brushes.White, 1);
    /// <summary>
    /// The lookup tables have 101 entries so that index = (int)(score * 100) covers 0.0 to 1.0
    /// inclusive; for example, a score of 1.0 maps to index 100.
    /// </summary>
    private static readonly SolidColorBrush[] ScoreBrushes = new SolidColorBrush[101];
    private static readonly Pen[] ScorePens = new Pen[101];
    private static readonly Pen[] ScoreDashedPens = new Pen[101];
    private static readonly Typeface TextTypeface = new("Segoe UI");

    /// <summary>
    /// Builds each brush and pen once for all instances. Freezing makes them immutable and
    /// shareable, so rendering never allocates them. For example, i = 73 stores the brush for
    /// ScoreToColor(0.73) at index 73.
    /// </summary>
    static MotionCaptureVisualHostControl()
    {
        for (var i = 0; i <= 100; i++)
        {
            var brush = new SolidColorBrush(ScoreToColor(i / 100f));
            brush.Freeze();
            ScoreBrushes[i] = brush;

            const int thickness = 2;
            var pen = new Pen(brush, thickness);
            pen.Freeze();
            ScorePens[i] = pen;

            var dashedPen = new Pen(brush, thickness)
            {
                DashStyle = new DashStyle([4.0, 4.0], 0)
            };
            dashedPen.Freeze();
            ScoreDashedPens[i] = dashedPen;
        }

        EllipseBorderPen.Freeze();
    }

    /// <summary>
    /// Gets or sets the bounding box data to be drawn as debug overlay.
    /// </summary>
    public ObservableCollection<PersonDetectionResult>? DebugBoundingBox
    {
        get => (ObservableCollection<PersonDetectionResult>?)GetValue(DebugBoundingBoxProperty);
        set => SetValue(DebugBoundingBoxProperty, value);
    }

    /// <summary>
    /// Gets or sets the key point data to be drawn as debug overlay.
    /// </summary>
    public ObservableCollection<IPoseKeyPointVM>? DebugKeyPoints
    {
        get => (ObservableCollection<IPoseKeyPointVM>?)GetValue(DebugKeyPointsProperty);
        set => SetValue(DebugKeyPointsProperty, value);
    }

    public bool ShowPersonBoundingBox
    {
        get => (bool)GetValue(ShowPersonBoundingBoxProperty);
        set => SetValue(ShowPersonBoundingBoxProperty, value);
    }

    public bool ShowPersonBoundingBoxMaxScore
    {
        get => (bool)GetValue(ShowPersonBoundingBoxMaxScoreProperty);
        set => SetValue(ShowPersonBoundingBoxMaxScoreProperty, value);
    }

    public bool ShowPersonBoundingBoxDashed
    {
        get => (bool)GetValue(ShowPersonBoundingBoxDashedProperty);
        set => SetValue(ShowPersonBoundingBoxDashedProperty, value);
    }

    public bool ShowPoseKeyPoint
    {
        get => (bool)GetValue(ShowPoseKeyPointProperty);
        set => SetValue(ShowPoseKeyPointProperty, value);
    }

    public bool ShowPoseKeyPointName
    {
        get => (bool)GetValue(ShowPoseKeyPointNameProperty);
        set => SetValue(ShowPoseKeyPointNameProperty, value);
    }

    public bool ShowPoseKeyPointScore
    {
        get => (bool)GetValue(ShowPoseKeyPointScoreProperty);
        set => SetValue(ShowPoseKeyPointScoreProperty, value);
    }

    public double OverlayRotation
    {
        get => (double)GetValue(OverlayRotationProperty);
        set => SetValue(OverlayRotationProperty, value);
    }

    public bool IsMirrored
    {
        get => (bool)GetValue(IsMirroredProperty);
        set => SetValue(IsMirroredProperty, value);
    }

    public bool IsFlipped
    {
        get => (bool)GetValue(IsFlippedProperty);
        set => SetValue(IsFlippedProperty, value);
    }

    /// <summary>
    /// Holds only _drawingVisual. The VisualChildrenCount and GetVisualChild overrides expose it to
    /// WPF's visual tree; without them the drawing would not be shown.
    /// </summary>
    private readonly VisualCollection _children;
    private readonly DrawingVisual _drawingVisual;

    protected override int VisualChildrenCount => _children.Count;

    protected override Visual GetVisualChild(int index)
    {
        return _children[index];
    }

    /// <summary>
    /// Read once in the constructor and passed to every FormattedText; it is not refreshed
    /// afterwards.
    /// </summary>
    private readonly double _pixelsPerDip;
    /// <summary>
    /// A single tooltip is reused for every hover and is opened and closed manually from the mouse
    /// handlers rather than through the ToolTip property.
    /// </summary>
    private readonly ToolTip _tooltip;

    public MotionCaptureVisualHostControl()
    {
        _children = new VisualCollection(this);
        _drawingVisual = new DrawingVisual();
        _children.Add(_drawingVisual);
        _pixelsPerDip = VisualTreeHelper.GetDpi(this).PixelsPerDip;
        _tooltip = new ToolTip
        {
            Placement = PlacementMode.Mouse,
            PlacementTarget = this,
            IsOpen = false
        };

        // Subscribe to size changes to redraw
        SizeChanged += OnSizeChanged;

        // Subscribe to mouse events for tooltip
        MouseMove += OnMouseMove;
        MouseLeave += OnMouseLeave;
    }

    /// <summary>
    /// Key points are checked before bounding boxes, so a key point inside a box shows its own
    /// tooltip. For a score of 0.874 the text reads "Name: 87%", because F0 rounds 87.4 to 87.
    /// </summary>
    private void OnMouseMove(object sender, MouseEventArgs e)
    {
        var position = e.GetPosition(this);

        var keyPoint = GetKeyPointAtPosition(position);

        if (keyPoint is not null)
        {
            _tooltip.Content = $"{keyPoint.Name}: {(100.0f * keyPoint.Score).ToString("F0", CultureInfo.InvariantCulture)}%";
            _tooltip.IsOpen = true;
            return;
        }

        var boundingBox = GetBoundingBoxAtPosition(position);
        if (boundingBox != null)
        {
            _tooltip.Content = $"Person: {(100.0f * boundingBox.MaxScore).ToString("F0", CultureInfo.InvariantCulture)}%";
            _tooltip.IsOpen = true;
        }
        else
        {
            // The tooltip closes when the cursor is over neither a key point nor a box.
            _tooltip.IsOpen = false;
        }
    }

    private void OnMouseLeave(object sender, MouseEventArgs e)
    {
        _tooltip.IsOpen = false;
    }

    /// <summary>
    /// Returns the first key point in collection order whose transformed position lies within twice
    /// the drawn radius of the cursor. Hits are only possible while the dots are shown, even if
    /// names or scores are still being drawn. For example, with ActualHeight 600 the radius is 3,
    /// the hit radius is 6 and its square is 36, so an offset of (5, 3) gives 34 and counts as a
    /// hit.
    /// </summary>
    private IPoseKeyPointVM? GetKeyPointAtPosition(Point position)
    {
        if (DebugKeyPoints == null || !ShowPoseKeyPoint)
        {
            return null;
        }

        var ellipseRadius = CalculateEllipseRadius();
        var hitRadius = ellipseRadius * 2; // Hit area larger than visual
        var hitRadiusSquared = hitRadius * hitRadius;

        var actualWidth = ActualWidth;
        var actualHeight = ActualHeight;

        foreach (var detection in DebugKeyPoints)
        {
            // Transform normalized point to display coordinates
            var transformedPoint = TransformPoint(detection.Point.X, detection.Point.Y, actualWidth, actualHeight,
                OverlayRotation, IsMirrored, IsFlipped);

            // Simple squared-distance check is faster than full geometric hit testing
            var dx = position.X - transformedPoint.X;
            var dy = position.Y - transformedPoint.Y;
            if (dx * dx + dy * dy <= hitRadiusSquared)
            {
                return detection;
            }
        }

        return null;
    }

    /// <summary>
    /// Returns the first box in collection order that contains the cursor, so for overlapping boxes
    /// the earlier item wins. Boxes only respond while ShowPersonBoundingBox is true.
    /// </summary>
    private PersonDetectionResult? GetBoundingBoxAtPosition(Point position)
    {
        if (DebugBoundingBox == null || !ShowPersonBoundingBox)
        {
            return null;
        }

        var actualWidth = ActualWidth;
        var actualHeight = ActualHeight;

        foreach (var detection in DebugBoundingBox)
        {
            // Transform normalized coordinates to display coordinates
            var topLeft = TransformPoint(detection.X1, detection.Y1, actualWidth, actualHeight,
                OverlayRotation, IsMirrored, IsFlipped);
            var bottomRight = TransformPoint(detection.X1 + detection.Width, detection.Y1 + detection.Height, actualWidth, actualHeight,
                OverlayRotation, IsMirrored, IsFlipped);

            // Rotation, mirroring or flipping can leave the transformed corners in any order, so
            // the min and absolute values rebuild a rectangle with non-negative size.
            var x = Math.Min(topLeft.X, bottomRight.X);
            var y = Math.Min(topLeft.Y, bottomRight.Y);
            var width = Math.Abs(bottomRight.X - topLeft.X);
            var height = Math.Abs(bottomRight.Y - topLeft.Y);

            var rect = new Rect(x, y, width, height);
            if (rect.Contains(position))
            {
                return detection;
            }
        }

        return null;
    }

    /// <summary>
    /// The passed drawingContext is not drawn into; all drawing goes into the DrawingVisual child,
    /// which WPF keeps until the next RenderVisuals call.
    /// </summary>
    protected override void OnRender(DrawingContext drawingContext)
    {
        base.OnRender(drawingContext);
        RenderVisuals();
    }
    
    private static Color ScoreToColor(float score)
    {
        return ColorUtils.ConvertScoreToColor(score);
    }

    /// <summary>
    /// Scales with height: 0.5% of ActualHeight, so a 600-unit-tall control gives a radius of 3.
    /// </summary>
    private double CalculateEllipseRadius()
    {
        return ActualHeight * 0.005;
    }

    /// <summary>
    /// 2% of ActualHeight, so a 600-unit-tall control gives a 12-unit font.
    /// </summary>
    private double CalculateFontSize()
    {
        return ActualHeight * .02;
    }

    private void OnCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        InvalidateVisual(); // Invalidate visual when collection changes
    }

    private void OnSizeChanged(object sender, SizeChangedEventArgs e)
    {
        InvalidateVisual(); // Redraw when size changes
    }

    /// <summary>
    /// Transforms normalized coordinates to render coordinates with axis swapping if needed
    /// </summary>
    private static Point TransformPoint(double x, double y, double w, double h, double deltaRotation, bool isMirrored, bool isFlipped)
    {
        var (outX, outY) = VideoTransformUtils.TransformPoint(x, y, w, h, deltaRotation, isMirrored, isFlipped);

        return new Point(outX, outY);
    }

    private void RenderVisuals()
    {
        // Returning before RenderOpen leaves the previous drawing on the visual unchanged when
        // either dimension is zero.
        if (RenderSize == new Size(0, 0) || RenderSize.Width == 0 || RenderSize.Height == 0)
        {
            return;
        }
        // Always clear the visual first
        using var drawingContext = _drawingVisual.RenderOpen();
        // The transform settings are read once per render instead of once per point.
        var isMirrored = IsMirrored;
        var isFlipped = IsFlipped;
        var deltaRotation = OverlayRotation;
        {
            var actualWidth = ActualWidth;
            var actualHeight = ActualHeight;
            // The font size is computed lazily and shared by key point labels and box labels
            // within one render.
            double? fontSize = null;
            double radius;

            // Draw key points
            if (DebugKeyPoints != null)
            {
                radius = CalculateEllipseRadius();
                fontSize ??= CalculateFontSize();

                foreach (var detection in DebugKeyPoints)
                {
                    // Transform normalized point to display coordinates
                    var transformedPoint = TransformPoint(detection.Point.X, detection.Point.Y, actualWidth, actualHeight,
                        deltaRotation, isMirrored, isFlipped);

                    if (ShowPoseKeyPoint)
                    {
                        // color based on score thresholds
                        var index = (int)(detection.Score * 100);
                        index = Math.Max(0, Math.Min(100, index));
                        var brush = ScoreBrushes[index];
                        drawingContext.DrawEllipse(brush, EllipseBorderPen, transformedPoint, radius, radius);
                    }

                    // Draw name and/or score if either option is enabled
                    if (ShowPoseKeyPointName || ShowPoseKeyPointScore)
                    {
                        var scoreText = $"{(100.0f * detection.Score).ToString("F0", CultureInfo.InvariantCulture)}%";
                        // (false, true) falls to the default arm and shows only the score; (false,
                        // false) never reaches this switch.
                        var displayText = (ShowPoseKeyPointName, ShowPoseKeyPointScore) switch
                        {
                            (true, true) => $"{detection.Name}: {scoreText}",
                            (true, false) => detection.Name,
                            _ => scoreText
                        };

                        var text = new FormattedText(
                            displayText,
                            CultureInfo.InvariantCulture,
                            FlowDirection.LeftToRight,
                            TextTypeface,
                            fontSize.Value,
                            Brushes.White,
                            _pixelsPerDip);

                        // Apply manual bounds checking since ClipToBounds doesn't work with DrawingVisual
                        var textX = Math.Clamp(transformedPoint.X + 4, 0, Math.Max(0, ActualWidth - text.Width));
                        // Places the label above the point, clamped between the top edge and the
                        // bottom edge minus the text height.
                        var textY = Math.Clamp(transformedPoint.Y - text.Height, 0, Math.Max(0, ActualHeight - text.Height));

                        drawingContext.DrawText(text, new Point(textX, textY));
                    }
                }
            }

            // Draw bounding box
            if (DebugBoundingBox != null)
            {
                foreach (var detection in DebugBoundingBox)
                {
                    // Transform normalized coordinates to display coordinates
                    var topLeft = TransformPoint(detection.X1, detection.Y1, actualWidth, actualHeight,
                        deltaRotation, isMirrored, isFlipped);
                    var bottomRight = TransformPoint(detection.X1 + detection.Width, detection.Y1 + detection.Height, actualWidth, actualHeight,
                        deltaRotation, isMirrored, isFlipped);

                    // Calculate rectangle bounds
                    var x = Math.Min(topLeft.X, bottomRight.X);
                    var y = Math.Min(topLeft.Y, bottomRight.Y);
                    var width = Math.Abs(bottomRight.X - topLeft.X);
                    var height = Math.Abs(bottomRight.Y - topLeft.Y);

                    if (ShowPersonBoundingBox)
                    {
                        // stroke colored by MaxScore
                        var index = (int)(detection.MaxScore * 100);
                        index = Math.Clamp(index, 0, 100);
                        var pen = ShowPersonBoundingBoxDashed
                            ? ScoreDashedPens[index]
                            : ScorePens[index];

                        var rect = new Rect(x, y, width, height);
                        // A transparent fill, unlike a null brush, is hit-testable in WPF, so the
                        // interior of the box receives mouse input as well as the outline.
                        drawingContext.DrawRectangle(Brushes.Transparent, pen, rect);
                    }

                    // Draw MaxScore text
                    if (ShowPersonBoundingBoxMaxScore)
                    {
                        // The MaxScore label can be drawn even when the box itself is hidden.
                        fontSize ??= CalculateFontSize();

                        var text = new FormattedText(
                            FormattableString.Invariant($"MaxScore: {detection.MaxScore:F1}"),
                            CultureInfo.InvariantCulture,
                            FlowDirection.LeftToRight,
                            TextTypeface,
                            fontSize.Value,
                            Brushes.White,
                            _pixelsPerDip);

                        // Unlike key point labels, this position is not clamped, so a box at the
                        // top edge puts its label partly above the control.
                        drawingContext.DrawText(text, new Point(x, y - text.Height)); // Above bounding box
                    }
                }
            }
            drawingContext.Close();
        }
    }

    /// <summary>
    /// Detaching from the old collection stops a replaced collection from still triggering redraws
    /// and from keeping a reference to this control through its event.
    /// </summary>
    private void SubscribeToCollectionChanged(INotifyCollectionChanged? oldCollection, INotifyCollectionChanged? newCollection)
    {
        // Unsubscribe from old collection
        if (oldCollection != null)
        {
            oldCollection.CollectionChanged -= OnCollectionChanged;
        }

        // Subscribe to new collection
        if (newCollection != null)
        {
            newCollection.CollectionChanged += OnCollectionChanged;
        }
    }



}
