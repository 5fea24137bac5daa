/*
 * Draws a ball-flight trajectory as a polyline, either as a side view (distance against height) or
 * a top view (distance against sideways deviation), and shows a tooltip for the sample nearest the
 * mouse. Drawing and hit-testing both map samples to pixels through CalculatePoint and both honour
 * ClipProgress, so only the drawn prefix of the trajectory can be hovered. 300 m fills the
 * element's width, and the vertical axis uses the same metres per pixel. OnRender reuses a frozen
 * pen keyed on the stroke brush and builds new frozen geometry on each pass.
 */
using MelraLin.Collect.Core.LaunchMonitor;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Math;
using MelraLin.WpfFramework.Helpers;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace MotionCatalyst.Present.UserControls.DataBoxes.LaunchMonitor;

public sealed class TrajectoryPathVisual : FrameworkElement
{
    /// <summary>
    /// Every property here is registered with AffectsRender, so setting any of them invalidates the
    /// visual and reruns OnRender.
    /// </summary>
    public static readonly DependencyProperty TrajectoryProperty = For<TrajectoryPathVisual>.Register(
        _ => _.Trajectory,
        (IReadOnlyList<BallTrajectoryPoint>?)null,
        FrameworkPropertyMetadataOptions.AffectsRender);

    /// <summary>
    /// Fraction of the trajectory that is drawn and hoverable; the default 1.0 means all samples.
    /// </summary>
    public static readonly DependencyProperty ClipProgressProperty = For<TrajectoryPathVisual>.Register(
        _ => _.ClipProgress,
        1.0,
        FrameworkPropertyMetadataOptions.AffectsRender);

    public static readonly DependencyProperty StrokeBrushProperty = For<TrajectoryPathVisual>.Register(
        _ => _.StrokeBrush,
        Brushes.White,
        FrameworkPropertyMetadataOptions.AffectsRender);

    public static readonly DependencyProperty FillBrushProperty = For<TrajectoryPathVisual>.Register(
        _ => _.FillBrush,
        Brushes.Transparent,
        FrameworkPropertyMetadataOptions.AffectsRender);

    public static readonly DependencyProperty RenderModeProperty = For<TrajectoryPathVisual>.Register(
        _ => _.RenderMode,
        TrajectoryRenderMode.SideView,
        FrameworkPropertyMetadataOptions.AffectsRender);

    /// <summary>
    /// Distance that spans the full width; it also sets the vertical scale through the element's
    /// aspect ratio.
    /// </summary>
    private const int MaxDistanceInMeters = 300;
    private const double HitTestMargin = 10.0;
    /// <summary>
    /// The pen is rebuilt only when StrokeBrush is replaced by a different object; _lastStrokeBrush
    /// remembers the brush it was built from.
    /// </summary>
    private System.Windows.Media.Pen? _strokePen;
    private System.Windows.Media.Brush? _lastStrokeBrush;
    private readonly ToolTip _tooltip;

    public TrajectoryPathVisual()
    {
        // Placed at the mouse and opened or closed only by the two mouse handlers.
        _tooltip = new ToolTip
        {
            Placement = System.Windows.Controls.Primitives.PlacementMode.Mouse,
            PlacementTarget = this,
            IsOpen = false
        };

        MouseMove += OnMouseMove;
        MouseLeave += OnMouseLeave;
    }

    private void OnMouseMove(object sender, System.Windows.Input.MouseEventArgs e)
    {
        var trajectory = Trajectory;
        // This is the same guard as in OnRender; a zero width would also make the vertical scale
        // divide by zero.
        if (trajectory.IsNullOrEmpty() || ActualWidth == 0 || ActualHeight == 0)
        {
            _tooltip.IsOpen = false;
            return;
        }

        var mousePos = e.GetPosition(this);
        var nearestPoint = GetNearestTrajectoryPoint(mousePos, trajectory);
        if (nearestPoint != null)
        {
            _tooltip.Content = FormatTooltipText(nearestPoint);
            _tooltip.IsOpen = true;
        }
        else
        {
            _tooltip.IsOpen = false;
        }
    }

    private void OnMouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
    {
        _tooltip.IsOpen = false;
    }

    private BallTrajectoryPoint? GetNearestTrajectoryPoint(Point mousePos, IReadOnlyList<BallTrajectoryPoint> trajectory)
    {
        var pixelsX = ActualWidth;
        var pixelsY = ActualHeight;

        // Determine how many points to check based on clip progress
        var totalCount = trajectory.Count;
        // Example: 50 samples at ClipProgress 0.25 give (int)12.5 = 12 samples. A progress of 0 or
        // below still yields 1, and any value from 1.0 up uses all samples.
        var pointCount = ClipProgress >= 1.0 ? totalCount : System.Math.Max(1, (int)(totalCount * ClipProgress));

        // Find the nearest point to the mouse position
        const double hitThreshold = 10.0; // pixels
        // Squared distances avoid a square root. A sample 6 px across and 8 px down gives 36 + 64
        // = 100, which is not below 100 and so is not a hit.
        var closestDistance = hitThreshold * hitThreshold;
        BallTrajectoryPoint? closestPoint = null;

        for (var i = 0; i < pointCount; i++)
        {
            var trajectoryPoint = trajectory[i];
            var screenPoint = CalculatePoint(trajectoryPoint, pixelsX, pixelsY);

            var dx = mousePos.X - screenPoint.X;
            var dy = mousePos.Y - screenPoint.Y;
            var distanceSquared = dx * dx + dy * dy;

            // The strict comparison means that on equal distances the earlier sample wins.
            if (distanceSquared < closestDistance)
            {
                closestDistance = distanceSquared;
                closestPoint = trajectoryPoint;
            }
        }

        return closestPoint;
    }

    private string FormatTooltipText(BallTrajectoryPoint point)
    {
        // Values show one decimal. Modes other than the two views show only the distance.
        return RenderMode switch
        {
            TrajectoryRenderMode.SideView => $"Distance: {point.X:F1}m, Height: {point.Y:F1}m",
            TrajectoryRenderMode.TopView => $"Distance: {point.X:F1}m, Deviation: {point.Z:F1}m",
            _ => $"X: {point.X:F1}m"
        };
    }

    public IReadOnlyList<BallTrajectoryPoint>? Trajectory
    {
        get => (IReadOnlyList<BallTrajectoryPoint>?) GetValue(TrajectoryProperty);
        set => SetValue(TrajectoryProperty, value);
    }

    public double ClipProgress
    {
        get => (double)GetValue(ClipProgressProperty);
        set => SetValue(ClipProgressProperty, value);
    }

    public System.Windows.Media.Brush StrokeBrush
    {
        get => (System.Windows.Media.Brush)GetValue(StrokeBrushProperty);
        set => SetValue(StrokeBrushProperty, value);
    }

    public System.Windows.Media.Brush FillBrush
    {
        get => (System.Windows.Media.Brush)GetValue(FillBrushProperty);
        set => SetValue(FillBrushProperty, value);
    }

    public TrajectoryRenderMode RenderMode
    {
        get => (TrajectoryRenderMode)GetValue(RenderModeProperty);
        set => SetValue(RenderModeProperty, value);
    }

    protected override void OnRender(System.Windows.Media.DrawingContext dc)
    {
        base.OnRender(dc);
        var trajectory = Trajectory;
        if (trajectory.IsNullOrEmpty() || ActualWidth == 0 || ActualHeight == 0)
        {
            return;
        }

        // Reuse pen if brush hasn't changed
        var brush = StrokeBrush;
        // Comparing references means that changes made inside the same brush object do not rebuild
        // the pen.
        if (_strokePen == null || !ReferenceEquals(_lastStrokeBrush, brush))
        {
            _strokePen = new System.Windows.Media.Pen(brush, 2.0);
            _strokePen.Freeze();
            _lastStrokeBrush = brush;
        }

        RenderTrajectory(dc, trajectory);
    }

    /// <summary>
    /// Renders ball trajectory using StreamGeometry for fast vector-based rendering.
    /// Renders up to floor(trajectory.Count * clip) points for clipped rendering.
    /// </summary>
    private void RenderTrajectory(System.Windows.Media.DrawingContext dc, IReadOnlyList<BallTrajectoryPoint> trajectory)
    {
        var pixelsX = ActualWidth;
        var pixelsY = ActualHeight;

        if (pixelsX == 0 || pixelsY == 0)
        {
            return;
        }

        var totalCount = trajectory.Count;
        // This uses the same count formula as GetNearestTrajectoryPoint, so the drawn and
        // hoverable prefixes match.
        var pointCount = ClipProgress >= 1.0 ? totalCount : System.Math.Max(1, (int)(totalCount * ClipProgress));

        // Create reusable geometry (frozen for performance)
        var geometry = new System.Windows.Media.StreamGeometry();
        using (var ctx = geometry.Open())
        {
            var first = true;
            for (var i = 0; i < pointCount; i++)
            {
                var point = trajectory[i];
                var screenPoint = CalculatePoint(point, pixelsX, pixelsY);

                if (first)
                {
                    // Start from ground level at the beginning of the ball flight
                    var groundPoint = RenderMode == TrajectoryRenderMode.SideView
                        ? new Point(screenPoint.X, pixelsY)
                        : new Point(screenPoint.X, pixelsY / 2);
                    ctx.BeginFigure(groundPoint, isFilled: false, isClosed: false);
                    first = false;
                }

                // This also runs for the first sample, so the path opens with a segment from the
                // baseline up to the first sample.
                ctx.LineTo(screenPoint, isStroked: true, isSmoothJoin: false);
            }
        }

        // Frozen geometry can no longer change; a new one is built on every render pass.
        geometry.Freeze();

        // Use pre-created Pen with frozen resources for maximum performance
        dc.DrawGeometry(
            FillBrush,
            _strokePen,
            geometry);
    }

    private Point CalculatePoint(BallTrajectoryPoint sample, double pixelsX, double pixelsY)
    {
        // Any other mode maps every sample to (0,0).
        return RenderMode switch
        {
            TrajectoryRenderMode.SideView => CalculateSideViewPoint(sample, pixelsX, pixelsY),
            TrajectoryRenderMode.TopView => CalculateTopViewPoint(sample, pixelsX, pixelsY),
            _ => new Point()
        };
    }

    private Point CalculateSideViewPoint(BallTrajectoryPoint sample, double pixelsX, double pixelsY)
    {
        // Example: a width of 600 and a height of 200 give 200/600 × 300 = 100 m of height, so
        // both axes use 0.5 m per pixel.
        var topMeters = pixelsY/pixelsX*MaxDistanceInMeters;
        var x = MathUtils.Lerp(sample.X, 0, MaxDistanceInMeters, 0, pixelsX);
        // With the scale above, a height of 50 m maps to 100 px, so y = 200 − 100 = 100.
        var y = pixelsY - MathUtils.LerpUnclamped(sample.Y, 0, topMeters, 0, pixelsY);
        // Negative heights would land below the bottom edge, so they are pinned to it.
        y = System.Math.Min(y, pixelsY);
        return new Point(x, y);
    }

    private Point CalculateTopViewPoint(BallTrajectoryPoint sample, double pixelsX, double pixelsY)
    {
        var pixelsYMiddle = pixelsY / 2.0;
        var topMeters = pixelsY/pixelsX*MaxDistanceInMeters;
        var x = MathUtils.Lerp(sample.X, 0, MaxDistanceInMeters, 0, pixelsX);
        // Negative Z draws above the middle and positive Z below it. At a width of 600 and a
        // height of 200, Z = −20 gives a deviation of 40 px, so y = 100 − 40 = 60.
        var diff = sample.Z < 0 ? -1 : +1;
        var deviation = MathUtils.Lerp(System.Math.Abs(sample.Z), 0, topMeters, 0, pixelsY);
        deviation = System.Math.Clamp(deviation, 0, pixelsY);
        var y = pixelsYMiddle + diff * deviation;
        return new Point(x, y);
    }
}
