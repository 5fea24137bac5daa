/*
 * Renders a combined centre-of-pressure dot, one dot per foot and a line joining the foot dots,
 * mapping each Length2d through Data.AreaRect into the current render size via PixelHelper.
 * UpdatePreCalc derives dot radii and stroke widths from the control height and caches every pen
 * in fields; it runs on resize, on most brush or factor changes, and lazily from OnRender. Mouse
 * moves test the pointer against the same positions, store the hovered element in
 * _highlightedDotType and show a tooltip. OnRender reads that field to enlarge the hovered dot or
 * swap in highlight pens.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using MelraLin.MotionCatalyst.DomainModel.Types;
using MelraLin.Utils.Extensions;
using MelraLin.WpfFramework;
using MelraLin.WpfFramework.Automation;
using MelraLin.WpfFramework.Helpers;
using MotionCatalyst.Present.UserControls.DataBoxes.CenterOfPressure.CenterOfPressureTrace;
using MotionCatalyst.Present.Utilities;
using TelnoRen.ViewModel.Interfaces.DataBoxes;
using Point = System.Windows.Point;
using Size = System.Windows.Size;

namespace MotionCatalyst.Present.UserControls.DataBoxes.CenterOfPressure.CenterOfPressureDots;

/// <summary>
/// Draws everything itself in OnRender and has no child elements, so hovering is worked out by hand
/// against computed positions.
/// </summary>
public sealed class CenterOfPressureDotsVisualHost : FrameworkElement
{
    /// <summary>
    /// Scales the hit radius for the dots; GetDotTypeAtPosition and DrawHitTestAreas read it each
    /// time, so no cached pen depends on it and no UpdatePreCalc callback is needed.
    /// </summary>
    public static readonly DependencyProperty HitTestMarginFactorProperty = For<CenterOfPressureDotsVisualHost>.Register(
        v => v.HitTestMarginFactor,
        1.0,
        FrameworkPropertyMetadataOptions.AffectsRender
    );

    /// <summary>
    /// Used as the distance threshold in IsPointNearLine and as half the width of the transparent
    /// line pen; the callback rebuilds that pen so a new margin takes effect at once.
    /// </summary>
    public static readonly DependencyProperty LineHitTestMarginProperty = For<CenterOfPressureDotsVisualHost>.Register(
        v => v.LineHitTestMargin,
        4.0, // Default 4 pixels margin for line hits
        FrameworkPropertyMetadataOptions.AffectsRender,
        (o, _) => o.UpdatePreCalc(o.RenderSize)
    );

    /// <summary>
    /// Each brush or factor that feeds a cached pen re-runs UpdatePreCalc with the current
    /// RenderSize on change; without it the old pen would keep being drawn until the next resize.
    /// </summary>
    public static readonly DependencyProperty CopCircleStrokeBrushProperty = For<CenterOfPressureDotsVisualHost>.Register(
        v => v.CopCircleStrokeBrush,
        (Brush)new SolidColorBrush(Colors.Black),
        FrameworkPropertyMetadataOptions.AffectsRender,
        (o, _) => o.UpdatePreCalc(o.RenderSize)
    );

    public static readonly DependencyProperty CopPerFootFillBrushLeftProperty =
        For<CenterOfPressureDotsVisualHost>.Register(
            v => v.CopPerFootFillBrushLeft,
            (Brush)new SolidColorBrush(Colors.LightGray),
            FrameworkPropertyMetadataOptions.AffectsRender,
            (o, _) => o.UpdatePreCalc(o.RenderSize)
        );

    public static readonly DependencyProperty CopPerFootFillBrushRightProperty =
        For<CenterOfPressureDotsVisualHost>.Register(
            v => v.CopPerFootFillBrushRight,
            (Brush)new SolidColorBrush(Colors.LightGray),
            FrameworkPropertyMetadataOptions.AffectsRender,
            (o, _) => o.UpdatePreCalc(o.RenderSize)
        );

    /// <summary>
    /// A new Data only needs a repaint, because positions are converted on every render and hit
    /// test and no cached pen depends on them.
    /// </summary>
    public static readonly DependencyProperty DataProperty = For<CenterOfPressureDotsVisualHost>.RegisterWithMetadata(
        v => v.Data,
        null,
        new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, (d, _) =>
            {
                if (d is CenterOfPressureDotsVisualHost o) o.InvalidateVisual();
            }
        )
        {
            // Clearing these flags means replacing the data object never triggers a layout pass,
            // only a redraw.
            AffectsMeasure = false,
            AffectsArrange = false,
            AffectsParentMeasure = false,
            AffectsParentArrange = false
        }
    );

    public static readonly DependencyProperty LineBetweenCopPerFootBrushProperty =
        For<CenterOfPressureDotsVisualHost>.Register(
            v => v.LineBetweenCopPerFootBrush,
            (Brush)new SolidColorBrush(Colors.Gray),
            FrameworkPropertyMetadataOptions.AffectsRender,
            (o, _) => o.UpdatePreCalc(o.RenderSize)
        );

    public static readonly DependencyProperty HighlightStrokeBrushProperty = For<CenterOfPressureDotsVisualHost>.Register(
        v => v.HighlightStrokeBrush,
        (Brush)new SolidColorBrush(Colors.Black),
        FrameworkPropertyMetadataOptions.AffectsRender,
        (o, _) => o.UpdatePreCalc(o.RenderSize)
    );

    public static readonly DependencyProperty HighlightSizeFactorProperty = For<CenterOfPressureDotsVisualHost>.Register(
        v => v.HighlightSizeFactor,
        1.3, // 30% larger for highlighted dots
        FrameworkPropertyMetadataOptions.AffectsRender,
        (o, _) => o.UpdatePreCalc(o.RenderSize)
    );

    public static readonly DependencyProperty LineHighlightStrokeBrushProperty =
        For<CenterOfPressureDotsVisualHost>.Register(
            v => v.LineHighlightStrokeBrush,
            (Brush)new SolidColorBrush(Colors.Black),
            FrameworkPropertyMetadataOptions.AffectsRender,
            (o, _) => o.UpdatePreCalc(o.RenderSize)
        );

    public static readonly DependencyProperty LineHighlightFillBrushProperty =
        For<CenterOfPressureDotsVisualHost>.Register(
            v => v.LineHighlightFillBrush,
            (Brush)new SolidColorBrush(Colors.Orange),
            FrameworkPropertyMetadataOptions.AffectsRender,
            (o, _) => o.UpdatePreCalc(o.RenderSize)
        );

    public static readonly DependencyProperty LineHighlightThicknessFactorProperty =
        For<CenterOfPressureDotsVisualHost>.Register(
            v => v.LineHighlightThicknessFactor,
            2.0,
            FrameworkPropertyMetadataOptions.AffectsRender,
            (o, _) => o.UpdatePreCalc(o.RenderSize)
        );

    /// <summary>
    /// The two combined-dot fill brushes are read directly in OnRender, so unlike the pen brushes
    /// they need no UpdatePreCalc callback.
    /// </summary>
    public static readonly DependencyProperty InactiveCopCircleFillBrushProperty =
        For<CenterOfPressureDotsVisualHost>.Register(
            v => v.InactiveCopCircleFillBrush,
            (Brush)new SolidColorBrush(Colors.Gray),
            FrameworkPropertyMetadataOptions.AffectsRender
        );

    public static readonly DependencyProperty ActiveCopCircleFillBrushProperty = For<CenterOfPressureDotsVisualHost>.Register(
        v => v.ActiveCopCircleFillBrush,
        (Brush)new SolidColorBrush(Colors.White),
        FrameworkPropertyMetadataOptions.AffectsRender
    );

    /// <summary>
    /// Static, so all instances use one function; it wraps CreatePen with ThreadsafeMemoize, keyed
    /// on brush and thickness through PenAndThicknessEqualityComparer. CreatePen is a property, so
    /// it is available here whatever the declaration order.
    /// </summary>
    public static readonly Func<(Brush brush, double thickness), Pen> GetOrCreatePenMemoized = CreatePen.ThreadsafeMemoize<
        (Brush brush, double thickness), Pen>(new PenAndThicknessEqualityComparer());

    /// <summary>
    /// Names the drawn element under the pointer; a null _highlightedDotType means none is hovered.
    /// </summary>
    private enum CopDotType
    {
        Center,
        LeftFoot,
        RightFoot,
        ConnectingLine
    }

    /// <summary>
    /// Pointer position in element coordinates from the last MouseMove that found Data set.
    /// </summary>
    private Point _lastMousePosition;
    private readonly ToolTip _dotTooltip;
    /// <summary>
    /// Written only by the mouse handlers and read by OnRender to pick highlight pens and enlarged
    /// radii.
    /// </summary>
    private CopDotType? _highlightedDotType;
    /// <summary>
    /// True from MouseEnter or any MouseMove until MouseLeave; it decides whether the transparent
    /// hit areas are drawn.
    /// </summary>
    private bool _isMouseInControl;

    /// <summary>
    /// Radius of the combined dot and its stroke width, taken from GetCopSizes for the current
    /// height.
    /// </summary>
    private double _pointSize;
    private double _strokeThickness;
    private Pen? _linePen;

    /// <summary>
    /// The per-foot values are 0.7 times the combined ones and are set together in UpdatePreCalc.
    /// </summary>
    private double _perFootCopStrokeThickness;
    private double _perFootCopSize;

    /// <summary>
    /// All pens here are rebuilt together by UpdatePreCalc and stay null until it first runs.
    /// </summary>
    private Pen? _ellipseStrokePen;
    private Pen? _highlightedCenterStrokePen;
    private Pen? _highlightedLeftStrokePen;
    private Pen? _highlightedRightStrokePen;
    private Pen? _lineHighlightOutlinePen;
    private Pen? _lineHighlightFillPen;
    private Pen? _hitAreaPen; // Invisible pen for the line between feet

    private Pen? _copStrokePen;

    public CenterOfPressureDotsVisualHost()
    {
        // One tooltip is reused for every element; only its content changes, and it is placed at
        // the mouse.
        _dotTooltip = new ToolTip
        {
            Placement = PlacementMode.Mouse,
            PlacementTarget = this,
            IsOpen = false
        };

        // Add mouse event handlers to track when the mouse enters/leaves this control
        MouseMove += OnMouseMove;
        MouseLeave += OnMouseLeave;
        // Repainting on entry lets OnRender draw the hit areas as soon as the pointer arrives.
        MouseEnter += (_, _) =>
        {
            _isMouseInControl = true;
            InvalidateVisual();
        };
    }

    private void OnMouseMove(object sender, MouseEventArgs e)
    {
        _isMouseInControl = true; // Ensure this is set if for some reason MouseEnter didn't fire first

        // With no Data there are no positions to test, so the highlight is cleared and hit testing
        // is skipped.
        if (Data is null)
        {
            _highlightedDotType = null;
            return;
        }

        _lastMousePosition = e.GetPosition(this);

        var newHighlightedDotType = GetDotTypeAtPosition(_lastMousePosition);

        // Only update if highlight state changed
        if (newHighlightedDotType != _highlightedDotType)
        {
            // The tooltip update and repaint happen only on a transition, so moving within the
            // same dot does no extra work.
            _highlightedDotType = newHighlightedDotType;

            if (_highlightedDotType is not null)
            {
                // Set tooltip content and show it
                _dotTooltip.Content = GetDotTypeLabel(_highlightedDotType.Value);
                _dotTooltip.IsOpen = true;
            }
            else
            {
                _dotTooltip.IsOpen = false;
            }

            // One repaint covers both gaining and losing a highlight.
            InvalidateVisual();
        }
    }

    private void OnMouseLeave(object sender, MouseEventArgs e)
    {
        // Clearing the flag stops the hit areas from being drawn on the next render; a repaint is
        // requested only when a highlight has to be removed.
        _isMouseInControl = false;

        if (_highlightedDotType is not null)
        {
            _highlightedDotType = null;
            _dotTooltip.IsOpen = false;
            InvalidateVisual();
        }
    }

    /// <summary>
    /// Factor for increasing the hit test margin around dots. Value of 1.5 will make hit test area 1.5x the dot size.
    /// </summary>
    [Category("Behavior")]
    public double HitTestMarginFactor
    {
        get => (double)GetValue(HitTestMarginFactorProperty);
        set => SetValue(HitTestMarginFactorProperty, value);
    }

    /// <summary>
    /// Margin in pixels for hit testing the line between dots.
    /// </summary>
    [Category("Behavior")]
    public double LineHitTestMargin
    {
        get => (double)GetValue(LineHitTestMarginProperty);
        set => SetValue(LineHitTestMarginProperty, value);
    }

    /// <summary>
    /// Tests in a fixed order (combined dot, left foot, right foot, then the line) and returns the
    /// first match, so where a dot overlaps another dot or the line, the earlier one wins. Every
    /// dot uses the combined radius times HitTestMarginFactor; a radius of 6 with factor 1.5 gives
    /// a 9 pixel hit circle.
    /// </summary>
    private CopDotType? GetDotTypeAtPosition(Point position)
    {
        if (Data is null)
        {
            return null;
        }

        var renderSize = RenderSize;
        var hitTestMargin = _pointSize * HitTestMarginFactor;

        // Check center dot
        if (Data.CenterCop is { } centerCop)
        {
            var centerPoint = PositionToPixels(centerCop, renderSize);
            if (IsPointNearDot(position, centerPoint, hitTestMargin))
            {
                return CopDotType.Center;
            }
        }

        // Check left foot dot
        if (Data.LeftFootCop is { } leftFootCop)
        {
            var leftPoint = PositionToPixels(leftFootCop, renderSize);
            if (IsPointNearDot(position, leftPoint, hitTestMargin))
            {
                return CopDotType.LeftFoot;
            }
        }

        // Check right foot dot
        if (Data.RightFootCop is { } rightFootCop)
        {
            var rightPoint = PositionToPixels(rightFootCop, renderSize);
            if (IsPointNearDot(position, rightPoint, hitTestMargin))
            {
                return CopDotType.RightFoot;
            }
        }

        // Check line between dots - always check if line is visible
        if (Data.LeftFootCop is { } leftCopForLine && Data.RightFootCop is { } rightCopForLine)
        {
            var leftCopPoint = PositionToPixels(leftCopForLine, renderSize);
            var rightCopPoint = PositionToPixels(rightCopForLine, renderSize);

            if (IsPointNearLine(position, leftCopPoint, rightCopPoint, LineHitTestMargin))
            {
                return CopDotType.ConnectingLine;
            }
        }

        return null;
    }

    /// <summary>
    /// Measures the distance to the segment after lengthening it by half the margin at each end,
    /// clamping t to 0..1 so points past an end measure to that end. For (0,0) to (10,0) with
    /// margin 4 the ends become -2 and 12; the point (13,0) projects past the end, t clamps to 1,
    /// the closest point is (12,0), and a squared distance of 1 is within 16, so it hits.
    /// </summary>
    private bool IsPointNearLine(Point testPoint, Point lineStart, Point lineEnd, double margin)
    {
        // Calculate distance from point to line segment
        var lineVector = lineEnd - lineStart;
        var lineLength = lineVector.Length;

        // A segment this short has no direction to normalize, so it is tested as a single point.
        if (lineLength < 0.001) // Avoid division by zero
        {
            return IsPointNearDot(testPoint, lineStart, margin);
        }

        // Normalize the line vector
        lineVector.Normalize();

        // Extend the line by the margin in both directions
        var extendedStart = lineStart - lineVector * margin * 0.5;
        var extendedEnd = lineEnd + lineVector * margin * 0.5;

        // Calculate distance from point to line segment
        var lineLengthSq = (extendedEnd.X - extendedStart.X) * (extendedEnd.X - extendedStart.X) +
                           (extendedEnd.Y - extendedStart.Y) * (extendedEnd.Y - extendedStart.Y);

        var t = Math.Max(0, Math.Min(1,
            ((testPoint.X - extendedStart.X) * (extendedEnd.X - extendedStart.X) +
             (testPoint.Y - extendedStart.Y) * (extendedEnd.Y - extendedStart.Y)) / lineLengthSq));

        var closestPoint = new Point(
            extendedStart.X + t * (extendedEnd.X - extendedStart.X),
            extendedStart.Y + t * (extendedEnd.Y - extendedStart.Y)
        );

        var distanceSquared = (testPoint.X - closestPoint.X) * (testPoint.X - closestPoint.X) +
                              (testPoint.Y - closestPoint.Y) * (testPoint.Y - closestPoint.Y);

        return distanceSquared <= margin * margin; // Compare with squared margin for efficiency
    }

    /// <summary>
    /// Plain Euclidean test in pixels with margin as a radius; a margin of 6 accepts points up to 6
    /// pixels from the centre.
    /// </summary>
    private bool IsPointNearDot(Point testPoint, Point dotCenter, double margin)
    {
        var distanceSquared = (testPoint.X - dotCenter.X) * (testPoint.X - dotCenter.X) +
                              (testPoint.Y - dotCenter.Y) * (testPoint.Y - dotCenter.Y);

        return distanceSquared <= margin * margin; // Compare with squared margin for efficiency
    }

    /// <summary>
    /// Builds the tooltip text; foot names come from Data.LeftFootLabel and RightFootLabel, and a
    /// null Data gives an empty string.
    /// </summary>
    private string GetDotTypeLabel(CopDotType dotType)
    {
        if (Data is null)
        {
            return string.Empty;
        }

        return dotType switch
        {
            CopDotType.Center => "Combined COP",
            CopDotType.LeftFoot => $"{Data.LeftFootLabel} Foot COP",
            CopDotType.RightFoot => $"{Data.RightFootLabel} Foot COP",
            CopDotType.ConnectingLine => "Current Stance",
            _ => string.Empty
        };
    }

    [Category("Appearance")]
    public Brush CopCircleStrokeBrush
    {
        get => (Brush)GetValue(CopCircleStrokeBrushProperty);
        set => SetValue(CopCircleStrokeBrushProperty, value);
    }

    [Category("Appearance")]
    public Brush CopPerFootFillBrushLeft
    {
        get => (Brush)GetValue(CopPerFootFillBrushLeftProperty);
        set => SetValue(CopPerFootFillBrushLeftProperty, value);
    }

    [Category("Appearance")]
    public Brush InactiveCopCircleFillBrush
    {
        get => (Brush)GetValue(InactiveCopCircleFillBrushProperty);
        set => SetValue(InactiveCopCircleFillBrushProperty, value);
    }

    [Category("Appearance")]
    public Brush ActiveCopCircleFillBrush
    {
        get => (Brush)GetValue(ActiveCopCircleFillBrushProperty);
        set => SetValue(ActiveCopCircleFillBrushProperty, value);
    }

    [Category("Appearance")]
    public Brush CopPerFootFillBrushRight
    {
        get => (Brush)GetValue(CopPerFootFillBrushRightProperty);
        set => SetValue(CopPerFootFillBrushRightProperty, value);
    }

    /// <summary>
    /// Supplies every position and the AreaRect; each drawing and hit-test path checks it for null
    /// before PositionToPixels dereferences it.
    /// </summary>
    public ICopPerFootData? Data
    {
        get => (ICopPerFootData?)GetValue(DataProperty);
        set => SetValue(DataProperty, value);
    }

    [Category("Appearance")]
    public Brush LineBetweenCopPerFootBrush
    {
        get => (Brush)GetValue(LineBetweenCopPerFootBrushProperty);
        set => SetValue(LineBetweenCopPerFootBrushProperty, value);
    }

    [Category("Appearance")]
    public Brush HighlightStrokeBrush
    {
        get => (Brush)GetValue(HighlightStrokeBrushProperty);
        set => SetValue(HighlightStrokeBrushProperty, value);
    }

    [Category("Appearance")]
    public double HighlightSizeFactor
    {
        get => (double)GetValue(HighlightSizeFactorProperty);
        set => SetValue(HighlightSizeFactorProperty, value);
    }

    [Category("Appearance")]
    public Brush LineHighlightStrokeBrush
    {
        get => (Brush)GetValue(LineHighlightStrokeBrushProperty);
        set => SetValue(LineHighlightStrokeBrushProperty, value);
    }

    [Category("Appearance")]
    public Brush LineHighlightFillBrush
    {
        get => (Brush)GetValue(LineHighlightFillBrushProperty);
        set => SetValue(LineHighlightFillBrushProperty, value);
    }

    [Category("Appearance")]
    public double LineHighlightThicknessFactor
    {
        get => (double)GetValue(LineHighlightThicknessFactorProperty);
        set => SetValue(LineHighlightThicknessFactorProperty, value);
    }

    /// <summary>
    /// GetCopSizes depends on the height, so every resize recomputes radii and pens before
    /// repainting.
    /// </summary>
    protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
    {
        base.OnRenderSizeChanged(sizeInfo);
        UpdatePreCalc(sizeInfo.NewSize);
        InvalidateVisual();
    }

    /// <summary>
    /// Draws back to front: transparent hit areas, the foot line, the combined dot, then the foot
    /// dots. So the foot dots cover the line ends and sit above the combined dot where they
    /// overlap.
    /// </summary>
    protected override void OnRender(DrawingContext dc)
    {
        base.OnRender(dc);

        if (Data is null)
        {
            return;
        }

        var leftFootCop = Data.LeftFootCop;
        var rightFootCop = Data.RightFootCop;
        var copCenter = Data.CenterCop;
        var renderSize = RenderSize;

        // Handles a render that comes before any resize or property callback, while the sizes are
        // still zero and the pens null.
        if (Math.Abs(_perFootCopSize) < 0.01 && _linePen is null)
        {
            UpdatePreCalc(renderSize);
        }

        // 2. Draw Hit Test Areas (if mouse is in control) - Draw these first, before the visible elements
        if (_isMouseInControl)
        {
            // Transparent shapes are still hit-testable in WPF, unlike null brushes, so these
            // widen the region around each dot and the line where this element gets mouse events.
            DrawHitTestAreas(dc, copCenter, leftFootCop, rightFootCop, renderSize);
        }

        // 3. Draw the line
        if (leftFootCop is { } leftCop && rightFootCop is { } rightCop)
        {
            // When hovered, the line is drawn twice on one geometry: first a pen 2 pixels wider in
            // LineHighlightStrokeBrush, then the fill pen on top, which leaves a 1 pixel border on
            // each side.
            var leftCopPoint = PositionToPixels(leftCop, renderSize);
            var rightCopPoint = PositionToPixels(rightCop, renderSize);

            // Draw line normally or with highlight based on hover state
            if (_highlightedDotType == CopDotType.ConnectingLine)
            {
                // Draw highlighted line with custom color
                var lineGeometry = new LineGeometry(leftCopPoint, rightCopPoint);

                // Draw a wider outline first
                dc.DrawGeometry(null, _lineHighlightOutlinePen, lineGeometry);

                // Then draw the inner line with custom highlight color
                dc.DrawGeometry(null, _lineHighlightFillPen, lineGeometry);
            }
            else
            {
                // Draw normal line
                dc.DrawLine(_linePen, leftCopPoint, rightCopPoint);
            }
        }

        // 4. Draw the Main COP circle
        if (copCenter is { } center)
        {
            // A combined dot flagged as outside the visible path gets the inactive fill instead of
            // the active one.
            var circleBrush = Data.IsOutSideVisibleCopPath
                ? InactiveCopCircleFillBrush
                : ActiveCopCircleFillBrush;

            // Apply highlight style if this dot is highlighted
            var copStrokePen = _copStrokePen;
            var copPointSize = _pointSize;

            // Hovering enlarges the combined dot by HighlightSizeFactor (radius 10 becomes 13 at
            // the default 1.3) and thickens its stroke through the highlight pen.
            if (_highlightedDotType == CopDotType.Center)
            {
                copStrokePen = _highlightedCenterStrokePen;
                copPointSize = _pointSize * HighlightSizeFactor;
            }

            DrawCopCircle(dc, circleBrush, copStrokePen, center, copPointSize, renderSize);
        }

        // 5. Draw the per-foot COP circles
        if (leftFootCop is { } leftFoot)
        {
            var fillBrush = CopPerFootFillBrushLeft;
            var strokePen = _ellipseStrokePen;
            var pointSize = _perFootCopSize;

            // Foot dots grow from the smaller per-foot radius, so with a combined radius of 10 a
            // hovered foot dot has radius 7 times 1.3, about 9.1.
            if (_highlightedDotType == CopDotType.LeftFoot)
            {
                strokePen = _highlightedLeftStrokePen;
                pointSize = _perFootCopSize * HighlightSizeFactor;
            }

            DrawCopCircle(dc, fillBrush, strokePen, leftFoot, pointSize, renderSize);
        }

        if (rightFootCop is { } rightFoot)
        {
            var fillBrush = CopPerFootFillBrushRight;
            var strokePen = _ellipseStrokePen;
            var pointSize = _perFootCopSize;

            if (_highlightedDotType == CopDotType.RightFoot)
            {
                strokePen = _highlightedRightStrokePen;
                pointSize = _perFootCopSize * HighlightSizeFactor;
            }

            DrawCopCircle(dc, fillBrush, strokePen, rightFoot, pointSize, renderSize);
        }
    }

    /// <summary>
    /// Draws circles of the combined radius times HitTestMarginFactor for the combined dot and of
    /// the per-foot radius times the factor for the foot dots, plus the wide transparent line pen.
    /// </summary>
    private void DrawHitTestAreas(DrawingContext dc, Length2d? centerCop, Length2d? leftFootCop, Length2d? rightFootCop,
        Size renderSize)
    {
        // Draw invisible hit test circles around each dot
        var hitTestMargin = _pointSize * HitTestMarginFactor;
        var smallerHitTestMargin = _perFootCopSize * HitTestMarginFactor;
        var invisibleBrush = Brushes.Transparent;

        // Center dot hit test circle
        if (centerCop is { } center)
        {
            // A combined position equal to Length2d.Zero gets no hit circle.
            if (!centerCop.Value.Equals(Length2d.Zero))
            {
                var centerPoint = PositionToPixels(center, renderSize);
                dc.DrawEllipse(invisibleBrush, null, centerPoint, hitTestMargin, hitTestMargin);
            }
        }

        // Left foot hit test circle
        if (leftFootCop is { } leftFoot)
        {
            var leftPoint = PositionToPixels(leftFoot, renderSize);
            dc.DrawEllipse(invisibleBrush, null, leftPoint, smallerHitTestMargin, smallerHitTestMargin);
        }

        // Right foot hit test circle
        if (rightFootCop is { } rightFoot)
        {
            var rightPoint = PositionToPixels(rightFoot, renderSize);
            dc.DrawEllipse(invisibleBrush, null, rightPoint, smallerHitTestMargin, smallerHitTestMargin);
        }

        // Line hit test - always draw this invisible wider line
        if (leftFootCop is { } leftCopForHitTest && rightFootCop is { } rightCopForHitTest)
        {
            // By this point OnRender has made sure UpdatePreCalc has run, which is what makes
            // _hitAreaPen non-null below.
            var leftCopPoint = PositionToPixels(leftCopForHitTest, renderSize);
            var rightCopPoint = PositionToPixels(rightCopForHitTest, renderSize);

            // Draw an invisible wider line for hit testing using our pre-created pen
            dc.DrawLine(_hitAreaPen!, leftCopPoint, rightCopPoint);
        }
    }

    /// <summary>
    /// Freezing makes the pen immutable and usable from any thread, so a cached pen can be handed
    /// to any instance.
    /// </summary>
    private static Func<(Brush brush, double thickness), Pen> CreatePen => (f) =>
    {
        var pen = new Pen(f.brush, f.thickness);
        pen.Freeze();

        return pen;
    };

    /// <summary>
    /// Recomputes every size-dependent value and pen from the height. With a combined radius of 10
    /// and stroke 2, foot dots get radius 7 and stroke 1.4, and highlight strokes are 3 and 2.1.
    /// With LineHighlightThicknessFactor 2, the hovered line is 2.8 wide inside a 4.8 outline.
    /// </summary>
    private void UpdatePreCalc(Size size)
    {
        // Only the first and last outputs of GetCopSizes are kept; the discarded ones are not used
        // by this control.
        CenterOfPressureTrace.DrawingHelpers.GetCopSizes(size.Height, out _pointSize, out _, out _, out _,
            out _strokeThickness);
        var pointSize = _pointSize;
        var strokeThickness = _strokeThickness;

        // Pre-calculate per-foot COP circle stroke thickness and size
        // Make foot dots 30% smaller than the main center of pressure dot
        _perFootCopStrokeThickness = 0.7 * strokeThickness;
        _perFootCopSize = 0.7 * pointSize;

        // Pre-create ALL pens we'll need
        _copStrokePen = GetOrCreatePenMemoized((CopCircleStrokeBrush, _strokeThickness));
        // The line and the foot outlines share the per-foot stroke width.
        _linePen = GetOrCreatePenMemoized((LineBetweenCopPerFootBrush, _perFootCopStrokeThickness));
        _ellipseStrokePen = GetOrCreatePenMemoized((CopCircleStrokeBrush, _perFootCopStrokeThickness));

        // Create highlight pens with appropriate stroke thickness
        _highlightedCenterStrokePen = GetOrCreatePenMemoized((HighlightStrokeBrush, _strokeThickness * 1.5));
        _highlightedLeftStrokePen = GetOrCreatePenMemoized((HighlightStrokeBrush, _perFootCopStrokeThickness * 1.5));
        _highlightedRightStrokePen = GetOrCreatePenMemoized((HighlightStrokeBrush, _perFootCopStrokeThickness * 1.5));

        // Create line highlight pens with custom colors
        var lineHighlightThickness = _perFootCopStrokeThickness * LineHighlightThicknessFactor;

        // For the outline effect, we'll use a thicker pen behind the visible inner pen
        _lineHighlightOutlinePen = GetOrCreatePenMemoized((LineHighlightStrokeBrush, lineHighlightThickness + 2.0));
        _lineHighlightFillPen = GetOrCreatePenMemoized((LineHighlightFillBrush, lineHighlightThickness));

        // Create the invisible hit test pen with transparent stroke but wider thickness for easier hit detection
        _hitAreaPen = new Pen(
            Brushes.Transparent, // Transparent stroke so it's invisible
            LineHitTestMargin * 2 // Wider than the actual line for easier hit testing
        );

        // Line cap style affects how the ends of the line extend
        _hitAreaPen.StartLineCap = PenLineCap.Round;
        // Round caps extend the transparent stroke by half its width past each foot dot, so with
        // the default margin of 4 the 8 pixel pen reaches 4 pixels beyond each end.
        _hitAreaPen.EndLineCap = PenLineCap.Round;
        // This pen is built directly rather than through the cache, and freezing it after setting
        // the caps makes it immutable like the others.
        _hitAreaPen.Freeze();
    }

    /// <summary>
    /// pointSize is passed as both radii, so the drawn diameter is twice pointSize.
    /// </summary>
    private void DrawCopCircle(DrawingContext dc, Brush brush, Pen? pen, Length2d position, double pointSize,
        Size renderSize)
    {
        var drawWhere = PositionToPixels(position, renderSize);
        dc.DrawEllipse(brush, pen, drawWhere, pointSize, pointSize);
    }

    /// <summary>
    /// Converts a Length2d into element pixels using Data.AreaRect and the given size; callers must
    /// make sure Data is not null first.
    /// </summary>
    private Point PositionToPixels(Length2d positionRelativeToAreaCenter, Size renderSize)
    {
        return PixelHelper.PositionToPixels(positionRelativeToAreaCenter, Data!.AreaRect, renderSize);
    }

    // UIAutomation
    protected override AutomationPeer OnCreateAutomationPeer()
    {
        // Returns a FrameworkElementDisableAutomationPeer for this element in place of the default
        // peer.
        return new FrameworkElementDisableAutomationPeer(this);
    }
}
