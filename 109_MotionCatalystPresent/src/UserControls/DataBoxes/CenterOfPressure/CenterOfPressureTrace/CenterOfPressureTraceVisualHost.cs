/*
 * Draws a center-of-pressure trace for the current playback Position. Depending on the data's
 * cache mode, each frame comes from a background cache loader or is drawn live by a renderer
 * during every render pass. Properties that change the drawn trace reset the cache and drop the
 * live renderer. Properties that shape the hover pens rebuild frozen pen fields instead. Mouse
 * handlers test the pointer against every path, switch IsMouseOverPath and a tooltip on
 * transitions, and invalidate so that OnRender adds overlays: a hit-test band while the mouse is
 * inside and an outlined highlight while it is over a path.
 */
using System;
using System.Buffers;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using MelraLin.WpfFramework.Automation;
using MelraLin.WpfFramework.Helpers;
using MotionCatalyst.Logging;
using MotionCatalyst.Present.UserControls.DataBoxes.CacheEngine;
using MotionCatalyst.Present.UserControls.DataBoxes.Graph;
using MotionCatalyst.Present.Utilities;
using TelnoRen.ViewModel.Interfaces;
using Vanara.PInvoke;
using Point = System.Windows.Point;
using Rectangle = System.Windows.Shapes.Rectangle;

namespace MotionCatalyst.Present.UserControls.DataBoxes.CenterOfPressure.CenterOfPressureTrace;

public sealed class CenterOfPressureTraceVisualHost : FrameworkElement
{
    /// <summary>
    /// The loader's loading callback sets this value by posting to the dispatcher (see the
    /// constructor), and AffectsRender redraws the host when the value flips.
    /// </summary>
    public static readonly DependencyProperty IsLoadingProperty = For<CenterOfPressureTraceVisualHost>.Register<bool>(
        x => x.IsLoading, default, FrameworkPropertyMetadataOptions.AffectsRender);

    #region Events and Threads

    /// <summary>
    /// The loader holds the cache engine for the current size. Get(RenderSize, preGenerate)
    /// supplies the engine to the pre-cache render path, and Reset(preGenerate) discards it
    /// whenever the data, appearance or size changes.
    /// </summary>
    private readonly CacheThreadLoader<DrawingGroupFramesCacheEngine<CopFrameData, CopInterframeData, DrawingGroup, Size>, CenterOfPressureTraceRenderer, Size, DrawingGroup, CopFrameData, CopInterframeData> _cacheLoader;

    #endregion
    
    public CenterOfPressureTraceVisualHost()
    {
        // The three delegates are a renderer factory bound to this host and a size, the engine
        // builder CreateCachedPlaybackFrames, and a loading callback. BeginInvoke queues the
        // IsLoading update onto this element's dispatcher, because a DependencyObject may only be
        // set from the thread that owns it.
        _cacheLoader = new CacheThreadLoader<DrawingGroupFramesCacheEngine<CopFrameData, CopInterframeData, DrawingGroup, Size>,
            CenterOfPressureTraceRenderer, Size, DrawingGroup, CopFrameData, CopInterframeData>(
            size => new CenterOfPressureTraceRenderer(this, size),
            CreateCachedPlaybackFrames,
            isLoading => this.Dispatcher.BeginInvoke(new System.Action(() => IsLoading = isLoading)));

        // The tooltip is not attached through the ToolTip property. OnMouseMove opens and closes
        // it by hand, so it appears only while the pointer is near a path, placed at the mouse.
        _pathTooltip = new ToolTip()
        {
            Placement = PlacementMode.Mouse,
            PlacementTarget = this,
            IsOpen = false
        };

        MouseMove += OnMouseMove;
        MouseLeave += OnMouseLeave;
        // Setting the flag and invalidating on entry draws the hit-test bands at once, before any
        // mouse move arrives.
        MouseEnter += (_, _) =>
        {
            _isMouseInControl = true;
            InvalidateVisual();
        };
        
        // The hover overlay methods use the three pen fields, so they are built here from the
        // default HighlightPen and HitTestMargin. With the default margin of 15, the hit-test pen
        // is 30 wide.
        ResetCachedPens();
    }

    #region Mouse Support
    
    private Point _lastMousePosition = new();
    
    private readonly ToolTip _pathTooltip;

    /// <summary>
    /// Mirrors IsMouseOverPath so that OnMouseMove acts only when the near/far state changes, not
    /// on every move.
    /// </summary>
    private bool _isHighlightingPath;
    /// <summary>
    /// Set on enter and on every move, and cleared on leave. DrawOverlays draws hit-test bands only
    /// while it is true.
    /// </summary>
    private bool _isMouseInControl;
    private Pen _hitTestPen;
    private Pen _outlinePen;
    private Pen _highlightPenWithCaps;

    // Static color constants for pen creation
    private static readonly Color DefaultOutlineColor = Colors.Black;

    public bool IsLoading
    {
        get => (bool)(GetValue(IsLoadingProperty) ?? false);
        set => SetValue(IsLoadingProperty, value);
    }

    /// <summary>
    /// Cached frames and the live renderer are built for one size. A resize must discard both, or
    /// frames would be drawn at the old scale.
    /// </summary>
    protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
    {
        base.OnRenderSizeChanged(sizeInfo);
        ResetCache();
        InvalidateVisual();
    }

    public static readonly DependencyProperty PositionProperty = For<CenterOfPressureTraceVisualHost>
        .RegisterWithMetadata<TimeSpan>(
            v => v.Position,
            default,
            new FrameworkPropertyMetadata(default(TimeSpan),
                FrameworkPropertyMetadataOptions.AffectsRender,
                OnPositionPropertyChanged)
            {
                AffectsMeasure = false,
                AffectsArrange = false,
                AffectsParentMeasure = false,
                AffectsParentArrange = false
            });
    
    /// <summary>
    /// A position change only redraws the host. The same cache engine or live renderer serves any
    /// position, so nothing is reset.
    /// </summary>
    private static void OnPositionPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is CenterOfPressureTraceVisualHost host)
        {
            host.InvalidateVisual();
        }
    }

    public static readonly DependencyProperty CenterOfPressureTraceDataProperty = For<CenterOfPressureTraceVisualHost>
        .RegisterWithMetadata<CenterOfPressureTraceVisualData>(
            v => v.CenterOfPressureTraceData,
            default,
            new FrameworkPropertyMetadata(default,
                FrameworkPropertyMetadataOptions.AffectsRender,
                (d, _) =>
                {
                    // New data makes every cached frame and the live renderer stale, so both are
                    // dropped before the redraw.
                    if (d is CenterOfPressureTraceVisualHost host)
                    {
                        host.ResetCache();
                        host.InvalidateVisual();
                    }
                })
            {
                AffectsMeasure = false,
                AffectsArrange = false,
                AffectsParentMeasure = false,
                AffectsParentArrange = false
            });

    /// <summary>
    /// This property and the four brush, colour and trace-type properties below it shape the
    /// rendered trace, so each change resets the cache. A new renderer then picks up the current
    /// values.
    /// </summary>
    public static readonly DependencyProperty PhaseStanceLinePenProperty = For<CenterOfPressureTraceVisualHost>
        .Register<Pen>(v => v.PhaseStanceLinePen, CreateDefaultPhaseStanceLinePen(),
            FrameworkPropertyMetadataOptions.AffectsRender,
            (d, _) => d?.ResetCache());

    public static readonly DependencyProperty NotPlayedPathBrushProperty = For<CenterOfPressureTraceVisualHost>
        .Register<Brush>(v => v.NotPlayedPathBrush, new SolidColorBrush(Colors.DarkGray),
            FrameworkPropertyMetadataOptions.AffectsRender,
            (d, _) => d?.ResetCache());

    public static readonly DependencyProperty PlayedPathBrushProperty = For<CenterOfPressureTraceVisualHost>
        .Register<Brush>(v => v.PlayedPathBrush, new SolidColorBrush(Colors.White),
            FrameworkPropertyMetadataOptions.AffectsRender,
            (d, _) => d?.ResetCache());

    public static readonly DependencyProperty TrailHeadColorProperty = For<CenterOfPressureTraceVisualHost>
        .Register<Color>(v => v.TrailHeadColor, Colors.Orange,
            FrameworkPropertyMetadataOptions.AffectsRender,
            (d, _) => d?.ResetCache());

    public static readonly DependencyProperty TrailTailColorProperty = For<CenterOfPressureTraceVisualHost>
        .Register<Color>(v => v.TrailTailColor, Colors.White,
            FrameworkPropertyMetadataOptions.AffectsRender,
            (d, _) => d?.ResetCache());

    public static readonly DependencyProperty TraceTypeProperty = For<CenterOfPressureTraceVisualHost>
        .Register<CopTraceTypeEnum>(v => v.TraceType, default,
            FrameworkPropertyMetadataOptions.AffectsRender,
            (d, _) => d?.ResetCache());

    /// <summary>
    /// Only the host's mouse handlers write this property. AffectsRender makes the highlight appear
    /// or disappear on the next render.
    /// </summary>
    public static readonly DependencyProperty IsMouseOverPathProperty = For<CenterOfPressureTraceVisualHost>.Register<bool>(v => v.IsMouseOverPath, default, FrameworkPropertyMetadataOptions.AffectsRender);

    /// <summary>
    /// Changing this pen rebuilds the derived pens. With the default thickness of 4, the outline
    /// pen is 6 wide and leaves a 1-pixel rim on each side of the highlight.
    /// </summary>
    public static readonly DependencyProperty HighlightPenProperty = For<CenterOfPressureTraceVisualHost>.Register<Pen>(v => v.HighlightPen, CreateDefaultHighlightPen(),
        FrameworkPropertyMetadataOptions.AffectsRender,
        (d, _) => d?.ResetCachedPens());

    /// <summary>
    /// The margin is the distance from the path, in pixels, that still counts as a hit. The
    /// hit-test pen is twice as wide, so the band reaches the margin on both sides.
    /// </summary>
    public static readonly DependencyProperty HitTestMarginProperty = For<CenterOfPressureTraceVisualHost>.Register<double>(
        v => v.HitTestMargin, 15,
        FrameworkPropertyMetadataOptions.AffectsRender,
        (d, _) => d?.ResetCachedPens());

    public static readonly DependencyProperty OutlineColorProperty = For<CenterOfPressureTraceVisualHost>.Register<Color>(
        v => v.OutlineColor, DefaultOutlineColor,
        FrameworkPropertyMetadataOptions.AffectsRender,
        (d, _) => d?.ResetCachedPens());

    /// <summary>
    /// The default trail covers 1000 ms. A change resets the cache because the renderer takes the
    /// trail length when it is built.
    /// </summary>
    public static readonly DependencyProperty MaxTrailDurationProperty = For<CenterOfPressureTraceVisualHost>.Register<TimeSpan>(
        v => v.MaxTrailDuration, TimeSpan.FromMilliseconds(1000),
        FrameworkPropertyMetadataOptions.AffectsRender,
        (d, _) => d?.ResetCache());

    [Category("Data")]
    public CenterOfPressureTraceVisualData CenterOfPressureTraceData
    {
        get => (CenterOfPressureTraceVisualData)GetValue(CenterOfPressureTraceDataProperty);
        set => SetValue(CenterOfPressureTraceDataProperty, value);
    }

    [Category("Appearance")]
    public Pen PhaseStanceLinePen
    {
        get => (Pen)GetValue(PhaseStanceLinePenProperty);
        set => SetValue(PhaseStanceLinePenProperty, value);
    }

    [Category("Appearance")]
    public TimeSpan MaxTrailDuration
    {
        get => (TimeSpan)(GetValue(MaxTrailDurationProperty) ?? TimeSpan.Zero);
        set => SetValue(MaxTrailDurationProperty, value);
    }

    [Category("Appearance")]
    public Brush NotPlayedPathBrush
    {
        get => (Brush)GetValue(NotPlayedPathBrushProperty);
        set => SetValue(NotPlayedPathBrushProperty, value);
    }

    [Category("Appearance")]
    public Brush PlayedPathBrush
    {
        get => (Brush)GetValue(PlayedPathBrushProperty);
        set => SetValue(PlayedPathBrushProperty, value);
    }

    [Category("Data")]
    public TimeSpan Position
    {
        get => (TimeSpan)(GetValue(PositionProperty) ?? TimeSpan.Zero);
        set => SetValue(PositionProperty, value);
    }

    
    [Category("Appearance")]
    public Color TrailHeadColor
    {
        get => (Color)(GetValue(TrailHeadColorProperty) ?? default(Color));
        set => SetValue(TrailHeadColorProperty, value);
    }
    
    [Category("Appearance")]
    public Color TrailTailColor
    {
        get => (Color)(GetValue(TrailTailColorProperty) ?? default(Color));
        set => SetValue(TrailTailColorProperty, value);
    }

    [Category("Data")]
    public CopTraceTypeEnum TraceType
    {
        get => (CopTraceTypeEnum)(GetValue(TraceTypeProperty) ?? default(CopTraceTypeEnum));
        set => SetValue(TraceTypeProperty, value);
    }

    [Category("Behavior")]
    public bool IsMouseOverPath
    {
        get => (bool)(GetValue(IsMouseOverPathProperty) ?? false);
        set => SetValue(IsMouseOverPathProperty, value);
    }

    [Category("Appearance")]
    public Pen HighlightPen
    {
        get => (Pen)GetValue(HighlightPenProperty);
        set => SetValue(HighlightPenProperty, value);
    }

    [Category("Behavior")]
    public double HitTestMargin
    {
        get => (double)GetValue(HitTestMarginProperty);
        set => SetValue(HitTestMarginProperty, value);
    }

    [Category("Appearance")]
    public Color OutlineColor
    {
        get => (Color)GetValue(OutlineColorProperty);
        set => SetValue(OutlineColorProperty, value);
    }

    /// <summary>
    /// When there is no data, only the base rendering runs. Full and Partial both use the cache,
    /// but only Full asks the loader to pre-generate frames. None and any unrecognised mode draw
    /// live.
    /// </summary>
    protected override void OnRender(DrawingContext dc)
    {
        base.OnRender(dc);

        if (CenterOfPressureTraceData == null) return;

        switch (CenterOfPressureTraceData.CacheMode)
        {
            case PreCacheMode.Full:
            case PreCacheMode.Partial:
                RenderWithPreCache(dc, CenterOfPressureTraceData.CacheMode == PreCacheMode.Full);
                break;
            case PreCacheMode.None:
            default:
                RenderWithNoCache(dc);
                break;
        }
    }

    private void RenderWithPreCache(DrawingContext dc, bool preGenerate)
    {
        // Passing the current RenderSize lets the loader hand back an engine built for that size.
        var cacheEngine = _cacheLoader.Get(RenderSize, preGenerate);

        try
        {
            // A null frame skips both the frame and the overlays for this pass. An exception is
            // logged and the frame stays blank instead of escaping OnRender.
            var frameArt = cacheEngine.GetFrameArt(Position, RenderSize);
            if (frameArt != null)
            {
                dc.DrawDrawing(frameArt);
                DrawOverlays(dc);
            }
        }
        catch (Exception ex)
        {
            Log.Present.Warn(ex, "Error during cached COP trace rendering");
        }
    }

    private void RenderWithNoCache(DrawingContext dc)
    {
        try
        {
            // The live renderer is created with the size at first use and is rebuilt after the
            // size changes.
            _liveRenderer ??= new CenterOfPressureTraceRenderer(this, RenderSize);
            // When at least two trail samples are supplied, the renderer draws the trail from
            // them. Otherwise it draws the trace itself for the current Position.
            var trail = CenterOfPressureTraceData!.TrailSamples;
            if (trail is not null && trail.Count >= 2)
            {
                _liveRenderer.DrawTrailFromSamples(dc, trail);
            }
            else
            {
                _liveRenderer.RenderDirectToContext(dc, Position);
            }
            DrawOverlays(dc);
        }
        catch (Exception ex)
        {
            Log.Present.Warn(ex, "Error during live COP trace rendering");
        }
    }

    /// <summary>
    /// The hit-test bands are drawn first, so the highlight paints over them.
    /// </summary>
    private void DrawOverlays(DrawingContext dc)
    {
        if (_isMouseInControl)
        {
            // Brushes.Transparent is still hit-testable in WPF, so this invisible band around each
            // path takes mouse input near the line.
            foreach (var path in CenterOfPressureTraceData!.CopPaths)
            {
                DrawHitTestArea(dc, path);
            }
        }

        if (IsMouseOverPath)
        {
            foreach (var path in CenterOfPressureTraceData!.CopPaths)
            {
                DrawPathHighlight(dc, path);
            }
        }
    }

    private void OnMouseMove(object sender, MouseEventArgs e)
    {
        _isMouseInControl = true;
        
        // With no paths there is nothing to hover, so the highlight flag is cleared and the
        // tooltip is left as it is.
        if (CenterOfPressureTraceData?.CopPaths == null || CenterOfPressureTraceData.CopPaths.Length == 0)
        {
            IsMouseOverPath = false;
            return;
        }

        _lastMousePosition = e.GetPosition(this);
        var isNearPath = IsPointNearPath(_lastMousePosition);
        
        // Only a change between near and far updates the property, the tooltip and the visual.
        // Moving along the path therefore costs one hit test per move.
        if (isNearPath != _isHighlightingPath)
        {
            _isHighlightingPath = isNearPath;
            IsMouseOverPath = isNearPath;
            
            if (isNearPath)
            {
                // When the data has no label, the text falls back to the trace type, for example
                // "{TraceType} Path".
                _pathTooltip.Content = CenterOfPressureTraceData?.TraceLabel ?? $"{TraceType} Path";
                _pathTooltip.IsOpen = true;
            }
            else
            {
                _pathTooltip.IsOpen = false;
            }
            
            InvalidateVisual();
        }
    }

    private void OnMouseLeave(object sender, MouseEventArgs e)
    {
        _isMouseInControl = false;
        // The extra redraw happens only when a highlight was showing. Otherwise the cleared flag
        // takes effect on the next render.
        if (_isHighlightingPath)
        {
            _isHighlightingPath = false;
            IsMouseOverPath = false;
            _pathTooltip.IsOpen = false;
            InvalidateVisual();
        }
    }

    /// <summary>
    /// Returns true as soon as any path is within HitTestMargin. Each test maps the sample data
    /// from AreaRect into RenderSize pixels, as the drawing methods do.
    /// </summary>
    private bool IsPointNearPath(Point position)
    {
        if (CenterOfPressureTraceData?.CopPaths == null || CenterOfPressureTraceData.CopPaths.Length == 0)
            return false;

        foreach (var path in CenterOfPressureTraceData.CopPaths)
        {
            if (CenterOfPressureTraceRenderer.IsPointNearPath(path, position, HitTestMargin,
                    CenterOfPressureTraceData.AreaRect, RenderSize))
            {
                return true;
            }
        }

        return false;
    }

    private void DrawHitTestArea(DrawingContext dc, CopPath path)
    {
        // At least two samples are needed to make a line segment.
        if (path.CopSamples.Length < 2)
            return;

        // A rented array can be longer than requested. Only the first CopSamples.Length entries
        // are filled and read, and the finally block returns the array even if mapping throws.
        var pixelPoints = ArrayPool<Point>.Shared.Rent(path.CopSamples.Length);
        try
        {
            for (var i = 0; i < path.CopSamples.Length; i++)
            {
                pixelPoints[i] = PixelHelper.PositionToPixels(
                    path.CopSamples[i].Data!,
                    CenterOfPressureTraceData!.AreaRect,
                    RenderSize);
            }

            var streamGeometry = new StreamGeometry();

            using (var context = streamGeometry.Open())
            {
                // The figure is open and unfilled, so it forms a polyline. For 3 samples it starts
                // at point 0, and the segment list passes points 1 and 2 to PolyLineTo.
                context.BeginFigure(pixelPoints[0], false, false);

                if (path.CopSamples.Length > 1)
                {
                    var remainingPoints = new ArraySegmentList<Point>(pixelPoints, 1, path.CopSamples.Length - 1);
                    context.PolyLineTo(remainingPoints, true, false);
                }
            }

            // Widening with the round-capped hit-test pen turns the thin line into an outline band
            // that is 2 × HitTestMargin wide.
            var hitTestGeometry = streamGeometry.GetWidenedPathGeometry(_hitTestPen);
            dc.DrawGeometry(Brushes.Transparent, null, hitTestGeometry);
        }
        finally
        {
            ArrayPool<Point>.Shared.Return(pixelPoints);
        }
    }

    private void DrawPathHighlight(DrawingContext dc, CopPath path)
    {
        if (path.CopSamples.Length < 2)
            return;

        // The same pooled conversion as DrawHitTestArea: rented points are mapped into pixels, and
        // the array is returned in finally.
        var pixelPoints = ArrayPool<Point>.Shared.Rent(path.CopSamples.Length);
        try
        {
            for (var i = 0; i < path.CopSamples.Length; i++)
            {
                pixelPoints[i] = PixelHelper.PositionToPixels(
                    path.CopSamples[i].Data!,
                    CenterOfPressureTraceData!.AreaRect,
                    RenderSize);
            }

            var streamGeometry = new StreamGeometry();

            using (var context = streamGeometry.Open())
            {
                context.BeginFigure(pixelPoints[0], false, false);

                if (path.CopSamples.Length > 1)
                {
                    var remainingPoints = new ArraySegmentList<Point>(pixelPoints, 1, path.CopSamples.Length - 1);
                    context.PolyLineTo(remainingPoints, true, false);
                }
            }

            // The wider outline pen is drawn first and the highlight pen over it, so the outline
            // shows as a rim on both sides.
            dc.DrawGeometry(null, _outlinePen, streamGeometry);
            dc.DrawGeometry(null, _highlightPenWithCaps, streamGeometry);
        }
        finally
        {
            ArrayPool<Point>.Shared.Return(pixelPoints);
        }
    }

    #endregion
    
    /// <summary>
    /// Null until the first live render. ResetCache clears it, so the next live render rebuilds it
    /// with the current size and values.
    /// </summary>
    private CenterOfPressureTraceRenderer? _liveRenderer;

    #region Default Pen and Color Creation

    /// <summary>
    /// The pen is frozen so that one instance can serve as the shared default for every host and be
    /// read from any thread.
    /// </summary>
    private static Pen CreateDefaultPhaseStanceLinePen()
    {
        var pen = new Pen(new SolidColorBrush(Colors.Gray), 2) { DashStyle = DashStyles.Dash };
        pen.Freeze();
        return pen;
    }

    private static Pen CreateDefaultHighlightPen()
    {
        // The default highlight is a dashed cyan pen 4 wide. Only its brush and thickness are
        // copied into the capped highlight pen.
        var pen = new Pen(new SolidColorBrush(Color.FromRgb(0, 255, 255)), 4) { DashStyle = DashStyles.Dash };
        pen.Freeze();
        return pen;
    }

    #endregion

    /// <summary>
    /// The engine is built from the renderer's frame-rendering method and its frame and inter-frame
    /// data.
    /// </summary>
    private DrawingGroupFramesCacheEngine<CopFrameData, CopInterframeData, DrawingGroup, Size> CreateCachedPlaybackFrames(
        CenterOfPressureTraceRenderer renderer, Size size, CancellationToken ct)
    {
        return new DrawingGroupFramesCacheEngine<CopFrameData, CopInterframeData, DrawingGroup, Size>(
            renderer.RenderFrame,
            renderer.FrameData,
            renderer.InterFrameData
        );
    }

    protected override AutomationPeer OnCreateAutomationPeer() => new FrameworkElementDisableAutomationPeer(this);
    private void ResetCache()
    {
        // Missing data counts as not Full, so the loader does not pre-generate frames.
        var preGenerate = CenterOfPressureTraceData?.CacheMode == PreCacheMode.Full;
        _cacheLoader.Reset(preGenerate);
        // The live renderer copies the data, brushes and trail length it was built with.
        _liveRenderer = null;
    }

    /// <summary>
    /// All three pens use round caps and joins so that path ends and corners look smooth. They are
    /// frozen after they are built.
    /// </summary>
    private void ResetCachedPens()
    {
        _hitTestPen = new Pen(Brushes.Transparent, HitTestMargin * 2)
        {
            StartLineCap = PenLineCap.Round,
            EndLineCap = PenLineCap.Round,
            LineJoin = PenLineJoin.Round
        };
        _hitTestPen.Freeze();

        // The outline pen is two pixels thicker than HighlightPen and uses OutlineColor, which is
        // black by default.
        _outlinePen = new Pen(new SolidColorBrush(OutlineColor), HighlightPen.Thickness + 2)
        {
            StartLineCap = PenLineCap.Round,
            EndLineCap = PenLineCap.Round,
            LineJoin = PenLineJoin.Round
        };
        _outlinePen.Freeze();

        // A new pen is created because HighlightPen may be frozen and lack round caps. Its dash
        // style is not copied, so the highlight is drawn solid.
        _highlightPenWithCaps = new Pen(HighlightPen.Brush, HighlightPen.Thickness)
        {
            StartLineCap = PenLineCap.Round,
            EndLineCap = PenLineCap.Round,
            LineJoin = PenLineJoin.Round
        };
        _highlightPenWithCaps.Freeze();
    }
}
