/*
 * Draws a left and an optional right graph plot as one WPF element, with a dot at the current
 * playback position. At runtime it does not draw directly: OnRender asks the cache loader for a
 * frame cache that matches the current RenderSize. The loader builds that cache through
 * CreateRenderer and CreateCache, and ToPresentationData turns the raw samples into pixel-space
 * frames. GetFrameArt then picks the drawing for Position. Changes to the data or to plot
 * visibility throw the cache away. Changes to stroke brushes or thicknesses rebuild the shared
 * frozen pens.
 */
using MelraLin.MotionCatalyst.DomainModel.Types;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Types;
using MelraLin.Utils.Types.Extensions;
using MelraLin.WpfFramework.Helpers;
using MotionCatalyst.Present.UserControls.DataBoxes.CacheEngine;
using MotionCatalyst.Present.UserControls.DataBoxes.Graph.Types;
using TelnoRen.ViewModel.Interfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using Point = System.Windows.Point;
using Size = System.Windows.Size;

namespace MotionCatalyst.Present.UserControls.DataBoxes.Graph
{
    public class GraphVisualHost : FrameworkElement
    {
        public static readonly DependencyProperty IsLoadingProperty = For<GraphVisualHost>.Register(x => x.IsLoading, false, FrameworkPropertyMetadataOptions.AffectsRender);
        /// <summary>
        /// Thickness and brush properties that feed a pen also rebuild that pen when they change,
        /// because AffectsRender alone would only re-render with the old pen.
        /// </summary>
        public static readonly DependencyProperty IndicatorCircleStrokeThicknessProperty = For<GraphVisualHost>.Register(x => x.IndicatorCircleStrokeThickness, 1.0, FrameworkPropertyMetadataOptions.AffectsRender, (self, args) => self.UpdatePointStrokePen());
        public static readonly DependencyProperty IndicatorCircleDiameterProperty = For<GraphVisualHost>.Register(x => x.IndicatorCircleDiameter, 5.0, FrameworkPropertyMetadataOptions.AffectsRender);
        public static readonly DependencyProperty GraphStrokeThicknessProperty = For<GraphVisualHost>.Register(x => x.GraphStrokeThickness, 1.0, FrameworkPropertyMetadataOptions.AffectsRender, (self, args) => self.UpdateGraphStrokePens());
        public static readonly DependencyProperty PointFillBrushProperty = For<GraphVisualHost>.Register(v => v.PointFillBrush, null, FrameworkPropertyMetadataOptions.AffectsRender);
        public static readonly DependencyProperty PointStrokeBrushProperty = For<GraphVisualHost>.Register(v => v.PointStrokeBrush, null, FrameworkPropertyMetadataOptions.AffectsRender, (self, args) => self.UpdatePointStrokePen());
        public static readonly DependencyProperty GraphPlayedStrokeBrushProperty = For<GraphVisualHost>.Register(x => x.GraphPlayedStrokeBrush, null, FrameworkPropertyMetadataOptions.AffectsRender, (self, args) => self.UpdateGraphStrokePens());
        public static readonly DependencyProperty GraphUnplayedStrokeBrushProperty = For<GraphVisualHost>.Register(x => x.GraphUnplayedStrokeBrush, null, FrameworkPropertyMetadataOptions.AffectsRender, (self, args) => self.UpdateGraphStrokePens());
        public static readonly DependencyProperty GraphPlayedFillBrushLeftProperty = For<GraphVisualHost>.Register(x => x.GraphPlayedFillBrushLeft, null, FrameworkPropertyMetadataOptions.AffectsRender);
        public static readonly DependencyProperty GraphPlayedFillBrushRightProperty = For<GraphVisualHost>.Register(x => x.GraphPlayedFillBrushRight, null, FrameworkPropertyMetadataOptions.AffectsRender);
        public static readonly DependencyProperty PointTextFontBrushProperty = For<GraphVisualHost>.Register(x => x.PointTextFontBrush, new SolidColorBrush(Color.FromArgb(180, 255, 255, 255)), FrameworkPropertyMetadataOptions.AffectsRender);
        public static readonly DependencyProperty GraphUnplayedFillBrushLeftProperty = For<GraphVisualHost>.Register(x => x.GraphUnplayedFillBrushLeft, null, FrameworkPropertyMetadataOptions.AffectsRender);
        public static readonly DependencyProperty GraphUnplayedFillBrushRightProperty = For<GraphVisualHost>.Register(x => x.GraphUnplayedFillBrushRight, null, FrameworkPropertyMetadataOptions.AffectsRender);
        /// <summary>
        /// Both data properties share one callback, so replacing either side discards the whole
        /// cache and not just one plot.
        /// </summary>
        public static readonly DependencyProperty GraphDataLeftProperty = For<GraphVisualHost>.Register(x => x.GraphDataLeft, null, FrameworkPropertyMetadataOptions.AffectsRender, OnGraphDataChanged);
        public static readonly DependencyProperty GraphDataRightProperty = For<GraphVisualHost>.Register(x => x.GraphDataRight, null, FrameworkPropertyMetadataOptions.AffectsRender, OnGraphDataChanged);
        /// <summary>
        /// Visibility is two-way by default and also resets the cache, because cached frames were
        /// drawn with the old visibility.
        /// </summary>
        public static readonly DependencyProperty IsLeftPlotVisibleProperty = For<GraphVisualHost>.Register(x => x.IsLeftPlotVisible, false,
            FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => d?.ResetCache());
        public static readonly DependencyProperty IsRightPlotVisibleProperty = For<GraphVisualHost>.Register(x => x.IsRightPlotVisible, false,
            FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => d?.ResetCache());
        public static readonly DependencyProperty PointTextFontSizeProperty =
            For<GraphVisualHost>.Register(x => x.PointTextFontSize, 12.0,
                FrameworkPropertyMetadataOptions.AffectsRender);

        public static readonly DependencyProperty PositionProperty =
            For<GraphVisualHost>.Register(x => x.Position, default(TimeSpan),
                FrameworkPropertyMetadataOptions.AffectsRender);

        public static readonly DependencyProperty PointTextFontFamilyProperty =
            For<GraphVisualHost>.Register(x => x.PointTextFontFamily, new FontFamily("Arial"),
                FrameworkPropertyMetadataOptions.AffectsRender);

        /// <summary>
        /// Owns the lifetime of the frame cache. It is handed the renderer factory, the cache
        /// factory and a loading-state callback, and is cleared through ResetCache whenever inputs
        /// that are baked into frames change.
        /// </summary>
        private readonly CacheThreadLoader<DrawingGroupFramesCacheEngine<FrameData, InterframeData, DrawingGroup, Size>, GraphVisualHostRenderer, Size, DrawingGroup, FrameData, InterframeData> _cacheLoader;
        /// <summary>
        /// These pens are internal rather than private, so other code in the assembly can reach
        /// them. They are replaced as a whole, never mutated, because they are frozen whenever
        /// possible.
        /// </summary>
        internal Pen PlayedGraphStrokePen;
        internal Pen UnplayedGraphStrokePen;
        internal Pen _pointStrokePen;

        public GraphVisualHost()
        {
            // Property-changed callbacks only fire on change, so the pens must be built once here
            // from the default values, or they would stay null until a brush or thickness is set.
            UpdateGraphStrokePens();
            UpdatePointStrokePen();

            _cacheLoader = new CacheThreadLoader<DrawingGroupFramesCacheEngine<FrameData, InterframeData, DrawingGroup, Size>, 
                GraphVisualHostRenderer, Size, DrawingGroup, FrameData, InterframeData>(CreateRenderer, CreateCache, isLoading => 
                {
                    // The loader may report loading state from any thread. Posting through the
                    // Dispatcher makes sure the dependency property is written on the thread that
                    // owns this element.
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        IsLoading = isLoading;
                    }));
                });
        }

        public bool IsLoading
        {
            get => (bool)(GetValue(IsLoadingProperty) ?? false);
            set => SetValue(IsLoadingProperty, value);
        }


        [Category("Appearance")]
        public Brush PointTextFontBrush
        {
            get { return (Brush)GetValue(PointTextFontBrushProperty); }
            set { SetValue(PointTextFontBrushProperty, value); }
        }

        [Category("Appearance")]
        public double PointTextFontSize
        {
            get => (double)(GetValue(PointTextFontSizeProperty) ?? 0.0);
            set => SetValue(PointTextFontSizeProperty, value);
        }

        [Category("Appearance")]
        public FontFamily PointTextFontFamily
        {
            get => (FontFamily)GetValue(PointTextFontFamilyProperty);
            set => SetValue(PointTextFontFamilyProperty, value);
        }

        /// <summary>
        /// A fresh pen is created each time instead of editing the old one, since a frozen pen
        /// cannot be modified. Freezing makes the pen immutable, so it can be read from threads
        /// other than the one that created it.
        /// </summary>
        private void UpdateGraphStrokePens()
        {
            PlayedGraphStrokePen = new Pen(GraphPlayedStrokeBrush, GraphStrokeThickness);
            UnplayedGraphStrokePen = new Pen(GraphUnplayedStrokeBrush, GraphStrokeThickness);

            if (PlayedGraphStrokePen.CanFreeze)
            {
                PlayedGraphStrokePen.Freeze();
            }
            if (UnplayedGraphStrokePen.CanFreeze)
            {
                UnplayedGraphStrokePen.Freeze();
            }
        }

        private void UpdatePointStrokePen()
        {
            _pointStrokePen = new Pen(PointStrokeBrush, IndicatorCircleStrokeThickness);
            // As with the graph pens, a pen whose brush cannot be frozen stays unfrozen.
            if (_pointStrokePen.CanFreeze)
            {
                _pointStrokePen.Freeze();
            }
        }

        [Category("Appearance")]
        public double IndicatorCircleStrokeThickness
        {
            get => (double)(GetValue(IndicatorCircleStrokeThicknessProperty) ?? 0.0);
            set => SetValue(IndicatorCircleStrokeThicknessProperty, value);
        }

        [Category("Appearance")]
        public double IndicatorCircleDiameter
        {
            get => (double)(GetValue(IndicatorCircleDiameterProperty) ?? 0.0);
            set => SetValue(IndicatorCircleDiameterProperty, value);
        }

        [Category("Appearance")]
        public double GraphStrokeThickness
        {
            get => (double)(GetValue(GraphStrokeThicknessProperty) ?? 0.0);
            set => SetValue(GraphStrokeThicknessProperty, value);
        }


        [Category("Data")]
        public GraphVisualHostData GraphDataLeft
        {
            get { return (GraphVisualHostData)GetValue(GraphDataLeftProperty); }
            set { SetValue(GraphDataLeftProperty, value); }
        }

        [Category("Data")]
        public GraphVisualHostData GraphDataRight
        {
            get { return (GraphVisualHostData)GetValue(GraphDataRightProperty); }
            set { SetValue(GraphDataRightProperty, value); }
        }

        [Category("Appearance")]
        public bool IsLeftPlotVisible
        {
            get { return (bool)GetValue(IsLeftPlotVisibleProperty); }
            set { SetValue(IsLeftPlotVisibleProperty, value); }
        }

        [Category("Appearance")]
        public bool IsRightPlotVisible
        {
            get { return (bool)GetValue(IsRightPlotVisibleProperty); }
            set { SetValue(IsRightPlotVisibleProperty, value); }
        }

        [Category("Appearance")]
        public Brush GraphPlayedFillBrushLeft
        {
            get => (Brush)GetValue(GraphPlayedFillBrushLeftProperty);
            set => SetValue(GraphPlayedFillBrushLeftProperty, value);
        }

        [Category("Appearance")]
        public Brush GraphPlayedFillBrushRight
        {
            get => (Brush)GetValue(GraphPlayedFillBrushRightProperty);
            set => SetValue(GraphPlayedFillBrushRightProperty, value);
        }

        [Category("Appearance")]
        public Brush GraphPlayedStrokeBrush
        {
            get => (Brush)GetValue(GraphPlayedStrokeBrushProperty);
            set => SetValue(GraphPlayedStrokeBrushProperty, value);
        }

        [Category("Appearance")]
        public Brush PointFillBrush
        {
            get { return (Brush)GetValue(PointFillBrushProperty); }
            set { SetValue(PointFillBrushProperty, value); }
        }

        [Category("Appearance")]
        public Brush PointStrokeBrush
        {
            get { return (Brush)GetValue(PointStrokeBrushProperty); }
            set { SetValue(PointStrokeBrushProperty, value); }
        }

        [Category("Data")]
        public TimeSpan Position
        {
            get => (TimeSpan)(GetValue(PositionProperty) ?? default(TimeSpan));
            set => SetValue(PositionProperty, value);
        }

        [Category("Appearance")]
        public Brush GraphUnplayedFillBrushLeft
        {
            get { return (Brush)GetValue(GraphUnplayedFillBrushLeftProperty); }
            set { SetValue(GraphUnplayedFillBrushLeftProperty, value); }
        }

        [Category("Appearance")]
        public Brush GraphUnplayedFillBrushRight
        {
            get { return (Brush)GetValue(GraphUnplayedFillBrushRightProperty); }
            set { SetValue(GraphUnplayedFillBrushRightProperty, value); }
        }

        [Category("Appearance")]
        public Brush GraphUnplayedStrokeBrush
        {
            get => (Brush)GetValue(GraphUnplayedStrokeBrushProperty);
            set => SetValue(GraphUnplayedStrokeBrushProperty, value);
        }

        protected override void OnRender(DrawingContext dc)
        {
            // Each distinct size gets its own cache from the loader, so a resize leads to a new
            // cache for the new dimensions.
            Size size = RenderSize;

            // Nothing is drawn without left data: right data alone is never shown. An empty or
            // zero size also skips drawing, since there is no area to map points onto.
            if (size == Size.Empty || size == default || GraphDataLeft == null) return;

            if (DesignerProperties.GetIsInDesignMode(this))
            {
                DrawDesignTime(dc);
            }
            else
            {
                // If no cache is ready for this size yet, Get yields null and this pass draws
                // nothing. The callback queues InvalidateVisual, so when the loader invokes it,
                // OnRender runs again and can pick up the finished cache.
                DrawingGroup drawing =
                    _cacheLoader.Get(size, () => 
                    {
                        Dispatcher.BeginInvoke(new Action(InvalidateVisual));
                    })
                        ?.GetFrameArt(Position, size);

                if (drawing != null) dc.DrawDrawing(drawing);
            }
        }

        /// <summary>
        /// Design mode has no cache, so one frame is rendered synchronously here from the current
        /// Position. This keeps the designer preview showing real data without starting the loader.
        /// </summary>
        private void DrawDesignTime(DrawingContext dc)
        {
            // Picks the sample whose time is closest to Position by absolute tick distance. For
            // example, with samples at 0, 100 and 200 ms and Position at 140 ms, the distances are
            // 140, 40 and 60, so the 100 ms sample wins. A null list gives null, which is what the
            // renderer receives when there is no right data.
            FrameData FramesToData(List<MelraLin.MotionCatalyst.DomainModel.Types.TimeSample<FrameData>> frames)
            {
                if (frames == null) return null;

                return Enumerable.MinBy(frames, f => Math.Abs((f.Time - Position).Ticks)).Data;
            }

            if (GraphDataLeft == null) return;

            // No token is passed here, so the default token applies and this conversion cannot be
            // cancelled.
            ToPresentationData(GraphDataLeft, RenderSize, out var framesLeft, out var interLeft);

            List<MelraLin.MotionCatalyst.DomainModel.Types.TimeSample<FrameData>> framesRight = null;
            InterframeData interRight = null;
            if (GraphDataRight != null)
            {
                ToPresentationData(GraphDataRight, RenderSize, out framesRight, out interRight);
            }

            var renderer = new GraphVisualHostRenderer(this);
            DrawingGroup drawing = renderer.RenderFrame(RenderSize, FramesToData(framesLeft), FramesToData(framesRight), interLeft, interRight);
            dc.DrawDrawing(drawing);
        }

        
        /// <summary>
        /// Runs for both GraphDataLeft and GraphDataRight, dropping all cached frames so the next
        /// render rebuilds from the new data.
        /// </summary>
        private static void OnGraphDataChanged(GraphVisualHost d, DependencyPropertyChangedEventArgs<GraphVisualHostData> e)
        {
            d?.ResetCache();
        }

        /// <summary>
        /// Builds the cache from the data held by the renderer rather than from this element's
        /// current properties. The left series drives the frames, and each frame also carries the
        /// matching right-hand data. It returns null when there is no renderer or when no left
        /// samples fall inside the displayed range.
        /// </summary>
        private DrawingGroupFramesCacheEngine<FrameData, InterframeData, DrawingGroup, Size> CreateCache(GraphVisualHostRenderer renderer, Size size, CancellationToken ct)
        {
            if (renderer == null) return null;

            // The token is passed through so a cancelled build can stop while frames are being
            // converted.
            ToPresentationData(renderer.GraphDataLeft, size, out var framesLeft, out var interLeft, ct);
            if (!framesLeft.Any())
            {
                return null;
            }
            List<MelraLin.MotionCatalyst.DomainModel.Types.TimeSample<FrameData>> framesRight = null;
            InterframeData interRight = null;

            if (renderer.GraphDataRight != null)
            {
                ToPresentationData(renderer.GraphDataRight, size, out framesRight, out interRight, ct);
            }

            // The right-hand data for each frame is looked up at the index stored in the left
            // frame. The two plots are therefore paired by their position within their displayed
            // samples, not by matching times.
            return new DrawingGroupFramesCacheEngine<FrameData, InterframeData, DrawingGroup, Size>(
                (s, f, i) => renderer.RenderFrame(s, f, framesRight?[f.CurrentGraphDataIndex].Data, i, interRight),
                framesLeft, interLeft);
        }

        /// <summary>
        /// The size argument is not used. A null renderer when there is no left data makes
        /// CreateCache return null as well, so nothing gets cached.
        /// </summary>
        private GraphVisualHostRenderer CreateRenderer(Size renderSize)
        {
            if (GraphDataLeft == null) return null;

            return new GraphVisualHostRenderer(this);
        }

        private void ResetCache()
        {
            _cacheLoader.Reset();
        }

        /// <summary>
        /// Converts one data set into two views of the same samples. The interframe data holds
        /// every point in the range at once, and the frame list holds one entry per sample with its
        /// index, raw sample and pixel position. Both are mapped with the same range, scale and
        /// size, so their points line up.
        /// </summary>
        private void ToPresentationData(
            GraphVisualHostData visualHostData,
            Size renderSize,
            out List<MelraLin.MotionCatalyst.DomainModel.Types.TimeSample<FrameData>> frames,
            out InterframeData interframeData, CancellationToken ct = default)
        {
            // Negative start times are clamped to zero, so the displayed range never reaches
            // before the start.
            TimeSpan startTime = visualHostData.RangeToDisplay.Start.Max(TimeSpan.Zero);
            // Both ends of the range are inclusive. For example, with a range of −2 s to 10 s and
            // samples at 0, 5, 10 and 11 s, the start becomes 0 and the samples at 0, 5 and 10 s
            // are kept.
            var displayedSamples = visualHostData.Samples
                .Where(s => s.Time >= startTime && s.Time <= visualHostData.RangeToDisplay.End)
                .ToList();

            // The clamped interval, not the original one, is used for pixel mapping, so the first
            // kept sample lands at the left edge of the clamped range.
            var displayedRange = new TimeInterval(startTime, visualHostData.RangeToDisplay.End);
            var displayedPoints = displayedSamples.Select(v => new MelraLin.Utils.Types.TimeSample<Point>(v.Time,
                GraphVisualHostRenderer.GraphPointToPixels(
                    v,
                    displayedRange,
                    visualHostData.GraphScale,
                    renderSize))).ToList();

            interframeData = new InterframeData(displayedRange, displayedPoints, visualHostData);

            // The index i counts only the samples in range, not positions in the full sample list;
            // CreateCache relies on this numbering when pairing the left and right series. The
            // token is applied to this pass only, while the interframe point list above is always
            // built in full.
            frames = displayedSamples.WithCancellation(ct).Select((sample, i) =>
            {
                Point p = GraphVisualHostRenderer.GraphPointToPixels(
                    sample,
                    displayedRange,
                    visualHostData.GraphScale,
                    renderSize);

                return new MelraLin.MotionCatalyst.DomainModel.Types.TimeSample<FrameData>(sample.Time, new FrameData(i, sample, p));
            }).ToList();
        }
    }
}
