/*
 * Draws a phase stance overlay: a dashed line between the left and right foot centers, plus a
 * 30-pixel direction line from its midpoint. Both are mapped to pixels by PixelHelper from
 * Data.Dimensions and the current RenderSize. Mouse handlers hit-test the pointer against the same
 * two segments through GetLineTypeAtPosition and keep the result in _highlightedLineType. On a
 * change they show or hide a tooltip and invalidate, and while any segment is hovered OnRender
 * draws both segments with the thicker highlight pens. UpdatePens rebuilds the highlight and
 * hit-area pens whenever an appearance property or HitTestMargin changes.
 */
using System;
using MotionCatalyst.Present.UserControls.DataBoxes.CenterOfPressure.CenterOfPressureTrace;
using MotionCatalyst.Present.Utilities;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.Utilities.Geometry;
using MelraLin.MotionCatalyst.DomainModel.Analysis.FootPrints;
using MelraLin.Utils.Extensions;
using MelraLin.WpfFramework.Automation;
using MelraLin.WpfFramework.Helpers;
using System.ComponentModel;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Input;
using System.Windows.Media;
using UnitsNet;

namespace MotionCatalyst.Present.UserControls.DataBoxes.CenterOfPressure.PhaseStance;

public sealed class PhaseStanceVisualHost : FrameworkElement
{
    private Point _lastMousePosition;
    private readonly System.Windows.Controls.ToolTip _lineTooltip;
    /// <summary>
    /// Null while no segment is under the pointer; each new hit-test result is compared against it,
    /// so the tooltip and the redraw only change on transitions.
    /// </summary>
    private StanceLineType? _highlightedLineType;
    /// <summary>
    /// Gates drawing of the transparent hit-area strokes in DrawPhaseStance; it is set on enter and
    /// move and cleared on leave.
    /// </summary>
    private bool _isMouseInControl = false;
    private Pen? _lineHighlightOutlinePen;
    private Pen? _lineHighlightFillPen;
    private Pen? _hitAreaPen;

    public PhaseStanceVisualHost()
    {
        _lineTooltip = new System.Windows.Controls.ToolTip
        {
            Placement = System.Windows.Controls.Primitives.PlacementMode.Mouse,
            PlacementTarget = this,
            IsOpen = false
        };

        MouseMove += OnMouseMove;
        MouseLeave += OnMouseLeave;
        MouseEnter += (_, _) =>
        {
            _isMouseInControl = true;
            InvalidateVisual();
        };

        // Property-changed callbacks only run when a value changes, so with default values the
        // pens would never be built; this call fills the highlight and hit-area pens that
        // DrawPhaseStance dereferences with the ! operator.
        UpdatePens();
    }

    private void OnMouseMove(object sender, System.Windows.Input.MouseEventArgs e)
    {
        _isMouseInControl = true;

        // Without stance data there is nothing to hit, so the highlight is cleared and no redraw
        // is requested.
        if (Data.PhaseStance == null)
        {
            _highlightedLineType = null;
            return;
        }

        _lastMousePosition = e.GetPosition(this);
        var lineType = GetLineTypeAtPosition(_lastMousePosition);
        
        // Only a change of hovered segment updates the tooltip and redraws, so moving along a line
        // costs just one hit test per event.
        if (lineType != _highlightedLineType)
        {
            _highlightedLineType = lineType;
            
            if (lineType.HasValue)
            {
                // Both segment types map to the same label, so moving from one line to the other
                // leaves the tooltip text as it was.
                _lineTooltip.Content = GetLineTypeLabel(lineType.Value);
                _lineTooltip.IsOpen = true;
            }
            else
            {
                _lineTooltip.IsOpen = false;
            }

            InvalidateVisual();
        }
    }

    private void OnMouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
    {
        _isMouseInControl = false;
        if (_highlightedLineType != null)
        {
            _highlightedLineType = null;
            _lineTooltip.IsOpen = false;
            InvalidateVisual();
        }
    }

    private string GetLineTypeLabel(StanceLineType lineType) => lineType switch
    {
        StanceLineType.StanceLine => "Phase Stance",
        StanceLineType.DirectionLine => "Phase Stance",
        _ => string.Empty
    };

    /// <summary>
    /// Recomputes the geometry that DrawPhaseStance draws (midpoint, −30 px length, angle + 90°),
    /// so the two must change together or the hover region drifts away from the visible lines. The
    /// stance line is tested first, so where the two segments overlap near the midpoint the result
    /// is StanceLine.
    /// </summary>
    private StanceLineType? GetLineTypeAtPosition(Point position)
    {
        if (Data.PhaseStance == null || Data.PhaseStance.LeftFootCenter == null || Data.PhaseStance.RightFootCenter == null)
            return null;

        var viewport = RenderSize;
        var margin = HitTestMargin;

        var leftCenterPoint = PixelHelper.PositionToPixels(Data.PhaseStance.LeftFootCenter.Value, Data.Dimensions, viewport);
        var rightCenterPoint = PixelHelper.PositionToPixels(Data.PhaseStance.RightFootCenter.Value, Data.Dimensions, viewport);

        if (IsPointNearLine(position, leftCenterPoint, rightCenterPoint, margin))
            return StanceLineType.StanceLine;

        if (Data.PhaseStance.StanceAngle != null)
        {
            var lineCenter = new Point((rightCenterPoint.X + leftCenterPoint.X) / 2, (rightCenterPoint.Y + leftCenterPoint.Y) / 2);
            const int arrowLength = -30;
            var angle = Data.PhaseStance.StanceAngle.Value + Angle.FromDegrees(90);
            var angleRad = angle.Radians;
            var lineEnd = new Point(lineCenter.X + arrowLength * Math.Cos(angleRad), lineCenter.Y + arrowLength * Math.Sin(angleRad));

            if (IsPointNearLine(position, lineCenter, lineEnd, margin))
                return StanceLineType.DirectionLine;
        }

        return null;
    }

    /// <summary>
    /// Accepts testPoint if it lies within margin of the segment after the segment is lengthened by
    /// margin/2 at each end. The point is projected onto the extended segment and the projection is
    /// clamped to [0,1], so points past the ends measure to the nearest endpoint; squared distances
    /// avoid a square root. Example: segment (0,0)-(10,0) with margin 4 extends to (-2,0)-(12,0),
    /// length² 196; point (5,3) gives toPoint (7,3), projection 98/196 = 0.5, closest (5,0),
    /// distance² 9 ≤ 16, so it is a hit.
    /// </summary>
    private bool IsPointNearLine(Point testPoint, Point lineStart, Point lineEnd, double margin)
    {
        var lineVector = lineEnd - lineStart;
        var lineLength = lineVector.Length;
        
        // Normalizing a zero-length vector yields NaN components, so a segment whose ends fall on
        // the same pixel never counts as hit.
        if (lineLength < 0.001)
            return false;

        lineVector.Normalize();
        var extendedStart = lineStart - lineVector * (margin * 0.5);
        var extendedEnd = lineEnd + lineVector * (margin * 0.5);
        var lineLengthSquared = (extendedEnd.X - extendedStart.X) * (extendedEnd.X - extendedStart.X) + 
                               (extendedEnd.Y - extendedStart.Y) * (extendedEnd.Y - extendedStart.Y);
        var toPoint = testPoint - extendedStart;
        var projection = Math.Max(0, Math.Min(1, (toPoint.X * (extendedEnd.X - extendedStart.X) + toPoint.Y * (extendedEnd.Y - extendedStart.Y)) / lineLengthSquared));
        
        var closestPoint = new Point(
            extendedStart.X + projection * (extendedEnd.X - extendedStart.X),
            extendedStart.Y + projection * (extendedEnd.Y - extendedStart.Y)
        );
        
        var distance = (testPoint.X - closestPoint.X) * (testPoint.X - closestPoint.X) + 
                      (testPoint.Y - closestPoint.Y) * (testPoint.Y - closestPoint.Y);
        
        return distance <= margin * margin;
    }

    #region Dependency Properties

    /// <summary>
    /// Changing Data redraws without touching layout; the callback also invalidates explicitly, in
    /// addition to the AffectsRender flag.
    /// </summary>
    public static readonly DependencyProperty DataProperty =
        For<PhaseStanceVisualHost>.RegisterWithMetadata(v => v.Data, default(PhaseStanceVisualData),
            new FrameworkPropertyMetadata(default(PhaseStanceVisualData), FrameworkPropertyMetadataOptions.AffectsRender, (d, _) => (d as PhaseStanceVisualHost)?.InvalidateVisual())
                { AffectsMeasure = false, AffectsArrange = false, AffectsParentMeasure = false, AffectsParentArrange = false });


    public static readonly DependencyProperty PhaseStanceLinePenProperty =
        For<PhaseStanceVisualHost>.Register(v => v.PhaseStanceLinePen, CreateDefaultPhaseStanceLinePen(),
            flags: FrameworkPropertyMetadataOptions.AffectsRender,
            changedCallback: (o, _) => o.UpdatePens());

    public static readonly DependencyProperty LineHighlightStrokeBrushProperty =
        For<PhaseStanceVisualHost>.Register(v => v.LineHighlightStrokeBrush, new SolidColorBrush(Colors.Black),
            flags: FrameworkPropertyMetadataOptions.AffectsRender,
            changedCallback: (o, _) => o.UpdatePens());

    public static readonly DependencyProperty LineHighlightFillBrushProperty =
        For<PhaseStanceVisualHost>.Register(v => v.LineHighlightFillBrush, new SolidColorBrush(Colors.Orange),
            flags: FrameworkPropertyMetadataOptions.AffectsRender,
            changedCallback: (o, _) => o.UpdatePens());

    public static readonly DependencyProperty LineHighlightThicknessFactorProperty =
        For<PhaseStanceVisualHost>.Register(v => v.LineHighlightThicknessFactor, 1.5,
            flags: FrameworkPropertyMetadataOptions.AffectsRender,
            changedCallback: (o, _) => o.UpdatePens());

    /// <summary>
    /// HitTestMargin triggers UpdatePens because the hit-area pen is 2 × margin wide;
    /// GetLineTypeAtPosition also reads it live as the hover tolerance on every move.
    /// </summary>
    public static readonly DependencyProperty HitTestMarginProperty =
        For<PhaseStanceVisualHost>.Register(v => v.HitTestMargin, 4.0,
            flags: FrameworkPropertyMetadataOptions.AffectsRender,
            changedCallback: (o, _) => o.UpdatePens());

    private enum StanceLineType
    {
        StanceLine,
        DirectionLine
    }

    #endregion

    [Category("Appearance")]
    public Pen PhaseStanceLinePen
    {
        get => (Pen)GetValue(PhaseStanceLinePenProperty);
        set => SetValue(PhaseStanceLinePenProperty, value);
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

    [Category("Behavior")]
    public double HitTestMargin
    {
        get => (double)GetValue(HitTestMarginProperty);
        set => SetValue(HitTestMarginProperty, value);
    }

    [Category("Data")]
    public PhaseStanceVisualData Data
    {
        get => (PhaseStanceVisualData)GetValue(DataProperty);
        set => SetValue(DataProperty, value);
    }

    /// <summary>
    /// Pixel positions are derived from RenderSize, so every resize has to redraw.
    /// </summary>
    protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
    {
        base.OnRenderSizeChanged(sizeInfo);
        InvalidateVisual();
    }

    protected override void OnRender(DrawingContext dc)
    {
        base.OnRender(dc);
        if (Data.PhaseStance == null)
            return;
        DrawPhaseStance(Data.PhaseStance, Data.Dimensions, dc, RenderSize);
    }

    private static Pen CreateDefaultPhaseStanceLinePen()
    {
        var pen = new Pen(new SolidColorBrush(Colors.Gray), 2) { DashStyle = DashStyles.Dash };
        pen.Freeze();
        return pen;
    }

    /// <summary>
    /// Builds a frozen pen; frozen Freezables are immutable, which lets one pen instance be handed
    /// to many controls and threads.
    /// </summary>
    private static Func<(Brush brush, double thickness), Pen> CreatePen => f =>
    {
        var pen = new Pen(f.brush, f.thickness);
        pen.Freeze();
        return pen;
    };

    /// <summary>
    /// Shared by all instances; CreatePen is wrapped with ThreadsafeMemoize, and
    /// PenAndThicknessEqualityComparer compares the (brush, thickness) keys.
    /// </summary>
    private static readonly Func<(Brush, double), Pen> GetOrCreatePenMemoized = CreatePen.ThreadsafeMemoize(comparer: new PenAndThicknessEqualityComparer());

    private void UpdatePens()
    {
        // Pre-create pens for highlight effects to avoid allocations during rendering
        var highlightThickness = PhaseStanceLinePen.Thickness * LineHighlightThicknessFactor;
        // Example with defaults: line pen thickness 2 × factor 1.5 = 3, so the outline pen is 5
        // wide and the fill pen 3 wide; with the fill drawn over the outline, the stroke brush
        // shows as a 1 px rim on each side.
        _lineHighlightOutlinePen = GetOrCreatePenMemoized((LineHighlightStrokeBrush, highlightThickness + 2));
        _lineHighlightFillPen = GetOrCreatePenMemoized((LineHighlightFillBrush, highlightThickness));
        
        // Pre-create hit test area pen
        _hitAreaPen = new Pen(Brushes.Transparent, HitTestMargin * 2)
        {
            StartLineCap = PenLineCap.Round,
            EndLineCap = PenLineCap.Round
        };
        _hitAreaPen.Freeze();
    }

    private void DrawPhaseStance(IStanceSample phaseStance, RectWithUnits areaRect, DrawingContext dc, Size renderSize)
    {
        // Both foot centers and the stance angle are required; if any is missing, nothing is drawn
        // and no hit-area strokes exist.
        if (phaseStance.LeftFootCenter == null || phaseStance.RightFootCenter == null)
            return;

        if (phaseStance.StanceAngle == null)
            return;

        var leftCenterPoint = PixelHelper.PositionToPixels(phaseStance.LeftFootCenter.Value, areaRect, renderSize);
        var rightCenterPoint = PixelHelper.PositionToPixels(phaseStance.RightFootCenter.Value, areaRect, renderSize);

        // Draw hit test highlight area (only when mouse is inside the control)
        if (_isMouseInControl)
        {
            DrawHitTestArea(dc, leftCenterPoint, rightCenterPoint);
        }

        // Either hovered type sets this flag, so hovering one segment highlights both.
        var isLineHighlighted = _highlightedLineType == StanceLineType.StanceLine || _highlightedLineType == StanceLineType.DirectionLine;
        if (isLineHighlighted)
        {
            var lineGeometry = new LineGeometry(leftCenterPoint, rightCenterPoint);
            // The outline goes first and the narrower fill on top, which gives a bordered
            // highlight.
            dc.DrawGeometry(null, _lineHighlightOutlinePen!, lineGeometry);
            dc.DrawGeometry(null, _lineHighlightFillPen!, lineGeometry);
        }
        else
        {
            dc.DrawLine(PhaseStanceLinePen, leftCenterPoint, rightCenterPoint);
        }

        var lineCenter = new Point((rightCenterPoint.X + leftCenterPoint.X) / 2, (rightCenterPoint.Y + leftCenterPoint.Y) / 2);
        const int arrowLength = -30;
        // Example: a StanceAngle of 0° becomes 90°, so cos is 0 and sin is 1 and lineEnd =
        // lineCenter + (0, −30). That is a segment 30 px upward on screen, because WPF's Y axis
        // grows downward.
        var angle = phaseStance.StanceAngle.Value + Angle.FromDegrees(90);
        var angleRad = angle.Radians;
        var lineEnd = new Point(
            lineCenter.X + arrowLength * Math.Cos(angleRad),
            lineCenter.Y + arrowLength * Math.Sin(angleRad)
        );

        // Draw hit test area for direction line (only when mouse is inside the control)
        if (_isMouseInControl)
        {
            DrawHitTestArea(dc, lineCenter, lineEnd);
        }

        if (isLineHighlighted)
        {
            var lineGeometry = new LineGeometry(lineCenter, lineEnd);
            dc.DrawGeometry(null, _lineHighlightOutlinePen!, lineGeometry);
            dc.DrawGeometry(null, _lineHighlightFillPen!, lineGeometry);
        }
        else
        {
            dc.DrawLine(PhaseStanceLinePen, lineCenter, lineEnd);
        }
    }

    /// <summary>
    /// The stroke is 2 × HitTestMargin wide with round caps, which roughly matches the band
    /// IsPointNearLine accepts. A Transparent brush, unlike null, counts for WPF hit testing, so
    /// the band stays invisible but still takes mouse input.
    /// </summary>
    private void DrawHitTestArea(DrawingContext dc, Point start, Point end)
    {
        dc.DrawLine(_hitAreaPen!, start, end);
    }

    protected override AutomationPeer OnCreateAutomationPeer() => new FrameworkElementDisableAutomationPeer(this);
}
