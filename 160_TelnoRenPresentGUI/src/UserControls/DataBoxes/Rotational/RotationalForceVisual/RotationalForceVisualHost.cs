/*
 * Draws a force-over-time graph on top of four coloured swing-phase bands, styling the part up to
 * the playback Position differently from the part after it. Setting RotationalData drops the frame
 * cache. The next OnRender rebuilds it: ToPresentationData trims the samples to a window around
 * the swing and splits them into shared interframe data and one frame per sample, and these go
 * with RenderFrame into a DrawingGroupFramesCacheEngine. Each render then asks that engine for the
 * drawing at Position. RenderFrame places everything through TimeToPixelsX and
 * RotationalForceToPixelsY, so bands, paths, labels and the marker share one coordinate system
 * built from the control's ActualWidth and ActualHeight.
 */
namespace TelnoRen.Present.GUI.UserControls.DataBoxes.Rotational.RotationalForceVisual
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Globalization;
    using System.Linq;
    using System.Windows;
    using System.Windows.Media;

    using TelnoRen.Present.GUI.UserControls.DataBoxes.CacheEngine;
    using TelnoRen.Utilities.Extensions;
    using TelnoRen.Utilities.Math;
    using TelnoRen.ViewModel.Interfaces;

    #endregion

    /// <summary>
    /// Has no child visuals and draws everything in OnRender; each dependency property below is
    /// registered with AffectsRender, so any change to one schedules a redraw.
    /// </summary>
    public class RotationalForceVisualHost : FrameworkElement
    {
        #region Fields

        /// <summary>
        /// Image drawn faintly by DrawSwingPhaseIcons at the TakeAway start; TbsImageSource goes at
        /// the DownSwing start and ImpactImageSource at the FollowThrough start.
        /// </summary>
        public static readonly DependencyProperty TakeAwayImageSourceProperty = DependencyProperty.Register(
          "TakeAwayImageSource",
          typeof(ImageSource),
          typeof(RotationalForceVisualHost),
          new FrameworkPropertyMetadata(
            null,
            FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty TbsImageSourceProperty = DependencyProperty.Register(
          "TbsImageSource",
          typeof(ImageSource),
          typeof(RotationalForceVisualHost),
          new FrameworkPropertyMetadata(
            null,
            FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty ImpactImageSourceProperty = DependencyProperty.Register(
          "ImpactImageSource",
          typeof(ImageSource),
          typeof(RotationalForceVisualHost),
          new FrameworkPropertyMetadata(
            null,
            FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Fill and outline of the circular marker drawn at the newest played sample.
        /// </summary>
        public static readonly DependencyProperty PointFillBrushProperty = DependencyProperty.Register(
          "PointFillBrush",
          typeof(Brush),
          typeof(RotationalForceVisualHost),
          new FrameworkPropertyMetadata(
            null,
            FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty PointStrokeBrushProperty = DependencyProperty.Register(
          "PointStrokeBrush",
          typeof(Brush),
          typeof(RotationalForceVisualHost),
          new FrameworkPropertyMetadata(
            null,
            FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Fills for the four full-height bands: window start to TakeAway, TakeAway to DownSwing,
        /// DownSwing to FollowThrough, and FollowThrough to window end.
        /// </summary>
        public static readonly DependencyProperty AddressBrushProperty = DependencyProperty.Register(
          "AddressBrush",
          typeof(Brush),
          typeof(RotationalForceVisualHost),
          new FrameworkPropertyMetadata(
            null,
            FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty BackSwingBrushProperty = DependencyProperty.Register(
          "BackSwingBrush",
          typeof(Brush),
          typeof(RotationalForceVisualHost),
          new FrameworkPropertyMetadata(
            null,
            FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty DownSwingBrushProperty = DependencyProperty.Register(
          "DownSwingBrush",
          typeof(Brush),
          typeof(RotationalForceVisualHost),
          new FrameworkPropertyMetadata(
            null,
            FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty FollowThroughBrushProperty = DependencyProperty.Register(
          "FollowThroughBrush",
          typeof(Brush),
          typeof(RotationalForceVisualHost),
          new FrameworkPropertyMetadata(
            null,
            FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Outlines every phase band and draws the zero-force baseline under the graph.
        /// </summary>
        public static readonly DependencyProperty GridLinePenProperty = DependencyProperty.Register(
          "GridLinePen",
          typeof(Pen),
          typeof(RotationalForceVisualHost),
          new FrameworkPropertyMetadata(
            null,
            FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Outline of the path from the first sample up to the current index; UnplayedPathPen
        /// outlines the rest.
        /// </summary>
        public static readonly DependencyProperty PlayedPathPenProperty = DependencyProperty.Register(
          "PlayedPathPen",
          typeof(Pen),
          typeof(RotationalForceVisualHost),
          new FrameworkPropertyMetadata(
            null,
            FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty UnplayedPathPenProperty = DependencyProperty.Register(
          "UnplayedPathPen",
          typeof(Pen),
          typeof(RotationalForceVisualHost),
          new FrameworkPropertyMetadata(
            null,
            FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Template that is cloned and re-pointed for every frame and never modified itself; if
        /// either gradient is null, RenderFrame returns no drawing at all.
        /// </summary>
        public static readonly DependencyProperty PlayedGraphGradientProperty = DependencyProperty.Register(
          "PlayedGraphGradient",
          typeof(LinearGradientBrush),
          typeof(RotationalForceVisualHost),
          new FrameworkPropertyMetadata(
            null,
            FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty UnplayedGraphGradientProperty = DependencyProperty.Register(
          "UnplayedGraphGradient",
          typeof(LinearGradientBrush),
          typeof(RotationalForceVisualHost),
          new FrameworkPropertyMetadata(
            null,
            FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// A new value runs HandleRotationalDataChanged, which discards the cache; the redraw that
        /// AffectsRender schedules then rebuilds it from the new data.
        /// </summary>
        public static readonly DependencyProperty RotationalDataProperty = DependencyProperty.Register(
          "RotationalData",
          typeof(RotationalForceVisualData),
          typeof(RotationalForceVisualHost),
          new FrameworkPropertyMetadata(
            null,
            FrameworkPropertyMetadataOptions.AffectsRender,
            HandleRotationalDataChanged));

        /// <summary>
        /// Playback time handed to the cache engine on each render; changing it triggers a redraw
        /// but does not rebuild the cached frames.
        /// </summary>
        public static readonly DependencyProperty PositionProperty = DependencyProperty.Register(
          "Position",
          typeof(TimeSpan),
          typeof(RotationalForceVisualHost),
          new FrameworkPropertyMetadata(
            default(TimeSpan),
            FrameworkPropertyMetadataOptions.AffectsMeasure |
            FrameworkPropertyMetadataOptions.AffectsArrange |
            FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Fixed culture passed to every FormattedText, so label layout does not follow the current
        /// thread culture.
        /// </summary>
        readonly CultureInfo _culture = CultureInfo.CreateSpecificCulture("en-US");

        /// <summary>
        /// Null until the first render that has data, and set back to null by ResetCache;
        /// appearance property changes do not clear it here.
        /// </summary>
        DrawingGroupFramesCacheEngine<RotationalForceVisualFrameData, RotationalForceVisualInterframeData>
          _framesCacheEngine;

        #endregion

        #region Properties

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

        [Category("Appearance")]
        public Brush AddressBrush
        {
            get { return (Brush)GetValue(AddressBrushProperty); }
            set { SetValue(AddressBrushProperty, value); }
        }

        [Category("Appearance")]
        public Brush BackSwingBrush
        {
            get { return (Brush)GetValue(BackSwingBrushProperty); }
            set { SetValue(BackSwingBrushProperty, value); }
        }

        [Category("Appearance")]
        public Brush DownSwingBrush
        {
            get { return (Brush)GetValue(DownSwingBrushProperty); }
            set { SetValue(DownSwingBrushProperty, value); }
        }

        [Category("Appearance")]
        public Brush FollowThroughBrush
        {
            get { return (Brush)GetValue(FollowThroughBrushProperty); }
            set { SetValue(FollowThroughBrushProperty, value); }
        }

        [Category("Appearance")]
        public Pen GridLinePen
        {
            get { return (Pen)GetValue(GridLinePenProperty); }
            set { SetValue(GridLinePenProperty, value); }
        }

        [Category("Appearance")]
        public Pen PlayedPathPen
        {
            get { return (Pen)GetValue(PlayedPathPenProperty); }
            set { SetValue(PlayedPathPenProperty, value); }
        }

        [Category("Appearance")]
        public Pen UnplayedPathPen
        {
            get { return (Pen)GetValue(UnplayedPathPenProperty); }
            set { SetValue(UnplayedPathPenProperty, value); }
        }

        [Category("Appearance")]
        public LinearGradientBrush PlayedGraphGradient
        {
            get { return (LinearGradientBrush)GetValue(PlayedGraphGradientProperty); }
            set { SetValue(PlayedGraphGradientProperty, value); }
        }

        [Category("Appearance")]
        public LinearGradientBrush UnplayedGraphGradient
        {
            get { return (LinearGradientBrush)GetValue(UnplayedGraphGradientProperty); }
            set { SetValue(UnplayedGraphGradientProperty, value); }
        }

        [Category("Appearance")]
        public ImageSource TakeAwayImageSource
        {
            get { return (ImageSource)GetValue(TakeAwayImageSourceProperty); }
            set { SetValue(TakeAwayImageSourceProperty, value); }
        }

        [Category("Appearance")]
        public ImageSource TbsImageSource
        {
            get { return (ImageSource)GetValue(TbsImageSourceProperty); }
            set { SetValue(TbsImageSourceProperty, value); }
        }

        [Category("Appearance")]
        public ImageSource ImpactImageSource
        {
            get { return (ImageSource)GetValue(ImpactImageSourceProperty); }
            set { SetValue(ImpactImageSourceProperty, value); }
        }

        [Category("Data")]
        public RotationalForceVisualData RotationalData
        {
            get { return (RotationalForceVisualData)GetValue(RotationalDataProperty); }
            set { SetValue(RotationalDataProperty, value); }
        }

        [Category("Data")]
        public TimeSpan Position
        {
            get { return (TimeSpan)GetValue(PositionProperty); }
            set { SetValue(PositionProperty, value); }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Builds the cache lazily on first use, so data set before the control is laid out is only
        /// processed once ActualWidth and ActualHeight are available.
        /// </summary>
        protected override void OnRender(DrawingContext dc)
        {
            // With no RotationalData the engine stays null, nothing is drawn, and the check
            // repeats on every render.
            if (_framesCacheEngine == null)
                CreateCachedData(RotationalData);
            DrawCachedData(dc, Position);
        }

        /// <summary>
        /// Static callback for RotationalDataProperty; it only discards the cache and leaves the
        /// rebuild to the next OnRender.
        /// </summary>
        static void HandleRotationalDataChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var s = d as RotationalForceVisualHost;
            if (s != null)
                s.ResetCache();
        }

        /// <summary>
        /// The guard reads the RotationalData property while the conversion uses the parameter;
        /// OnRender always passes that same property.
        /// </summary>
        void CreateCachedData(RotationalForceVisualData rotationalForceVisualData)
        {
            if (RotationalData == null)
                return;
            IEnumerable<RotationalForceVisualFrame> frames;
            RotationalForceVisualInterframeData ifd;
            ToPresentationData(rotationalForceVisualData, out frames, out ifd);
            // The engine receives this control and RenderFrame as a callback, and RenderFrame
            // produces the drawing for each frame.
            _framesCacheEngine =
              new DrawingGroupFramesCacheEngine<RotationalForceVisualFrameData, RotationalForceVisualInterframeData>(
                this, RenderFrame, frames, ifd);
        }

        void DrawCachedData(DrawingContext dc, TimeSpan time)
        {
            if (_framesCacheEngine != null)
            {
                var drawingGroup = _framesCacheEngine.GetDrawingGroup(time);
                dc.DrawDrawing(drawingGroup);
            }
        }

        /// <summary>
        /// Builds one frame's drawing: bands and phase labels, then the played and unplayed filled
        /// paths, the baseline, and the current-value marker. It reads the control's size and
        /// appearance properties at the moment it is called.
        /// </summary>
        DrawingGroup RenderFrame(RotationalForceVisualFrameData frameData, RotationalForceVisualInterframeData interframeData)
        {
            if (interframeData.GraphData.IsNullOrEmpty())
                return null;
            // Missing gradients suppress the whole frame, bands included, not just the graph fill.
            if (PlayedGraphGradient == null || UnplayedGraphGradient == null)
                return null;

            var playedBrush = UpdateStretchedGradient(PlayedGraphGradient, frameData, interframeData);
            var unplayedBrush = UpdateStretchedGradient(UnplayedGraphGradient, frameData, interframeData);

            var graphData = interframeData.GraphData;
            // The split shares the sample at the current index. With 10 samples and index 4,
            // played holds 0–4 and unplayed holds 4–9, so the two paths meet without a gap.
            var playedSamples = GetPlayedSamples(frameData, graphData);
            var unplayedSamples = GetUnplayedSamples(frameData, graphData);
            var pp = GetPathGeometry(playedSamples, interframeData);
            var up = GetPathGeometry(unplayedSamples, interframeData);

            // Phase boundaries become x pixels once per frame and are reused for bands and labels.
            var startTime = TimeToPixelsX(interframeData.StartTime, interframeData);
            var takeAwayTime = TimeToPixelsX(interframeData.TakeAway.Start, interframeData);
            var dsTime = TimeToPixelsX(interframeData.DownSwing.Start, interframeData);
            var ftTime = TimeToPixelsX(interframeData.FollowThrough.Start, interframeData);
            var endTime = TimeToPixelsX(interframeData.EndTime, interframeData);

            var output = new DrawingGroup();
            using (var dc = output.Open())
            {
                // Draw order sets layering: bands at the back, then labels, then both paths, the
                // baseline, and the marker on top.
                DrawSwingPhaseRects(dc, startTime, takeAwayTime, dsTime, ftTime, endTime);
                DrawSwingPhaseLabels(dc, takeAwayTime, dsTime, ftTime);

                DrawGraph(dc, pp, up, playedBrush, unplayedBrush);

                DrawGraphBaseline(dc, interframeData, playedSamples, unplayedSamples);

                // Takes the newest played sample, so the marker and its number follow the playback
                // position.
                var current = playedSamples.Last();
                var p = GraphPointToPixels(current, interframeData);
                DrawPointAndLabel(dc, current, p);
                dc.Close();
            }

            // Freezing makes the cached drawing read-only, so it can be reused on later renders
            // without change tracking.
            output.Freeze();
            return output;
        }

        /// <summary>
        /// Draws a horizontal line at zero force from the first played sample's time to the last
        /// unplayed sample's time, spanning the whole trimmed window.
        /// </summary>
        void DrawGraphBaseline(DrawingContext dc, RotationalForceVisualInterframeData ifd, IEnumerable<RotationalForceInputSample> playedSamples, IEnumerable<RotationalForceInputSample> unplayedSamples)
        {
            // extend to 0 force
            var firstPlayed = playedSamples.First();
            var lastUnplayed = unplayedSamples.Last();
            // Zeroing the values moves both ends onto the zero-force level before conversion, so
            // the line is horizontal.
            firstPlayed.Value = 0;
            lastUnplayed.Value = 0;
            var firstPoint = GraphPointToPixels(firstPlayed, ifd);
            var lastPoint = GraphPointToPixels(lastUnplayed, ifd);

            dc.DrawLine(GridLinePen, firstPoint, lastPoint);
        }

        /// <summary>
        /// Places each golfer image centred on its phase boundary along the bottom edge.
        /// </summary>
        void DrawSwingPhaseIcons(DrawingContext dc, double taTimePixels, double dsTimePixels, double ftTimePixels)
        {
            DrawGolferImage(dc, taTimePixels, TakeAwayImageSource);
            DrawGolferImage(dc, dsTimePixels, TbsImageSource);
            DrawGolferImage(dc, ftTimePixels, ImpactImageSource);
        }

        void DrawPointAndLabel(DrawingContext dc, RotationalForceInputSample current, Point point)
        {
            // Marker size scales with height: at 200 px, the radius is 7 and the outline is 1.6.
            var circleRadius = ActualHeight * 0.035;
            var circleStroke = ActualHeight * 0.008;
            dc.DrawEllipse(PointFillBrush, new Pen(PointStrokeBrush, circleStroke), point, circleRadius, circleRadius);

            DrawPointLabel(dc, current, point, circleRadius);
        }

        /// <summary>
        /// Receives the circle radius and uses it as the offset, putting the text up and to the
        /// right of the marker by one radius on each axis.
        /// </summary>
        void DrawPointLabel(DrawingContext dc, RotationalForceInputSample current, Point point, double circleDiameter)
        {
            var margin = circleDiameter;
            var textPoint = new Point(point.X + margin, point.Y - margin);
            // Convert.ToInt32 rounds to the nearest integer with halves going to even, so 12.5
            // shows 12 and 13.5 shows 14.
            var textValue = Convert.ToInt32(current.Value).ToString();
            var formattedText = GetFormattedText(textValue);
            dc.DrawText(formattedText, textPoint);
        }

        /// <summary>
        /// The unplayed path is drawn second, so it sits above the played path where they touch at
        /// the shared sample.
        /// </summary>
        void DrawGraph(DrawingContext dc, StreamGeometry playedPath, StreamGeometry unplayedPath, LinearGradientBrush playedGraphGradient, LinearGradientBrush unplayedGraphGradient)
        {
            dc.DrawGeometry(playedGraphGradient, PlayedPathPen, playedPath);
            dc.DrawGeometry(unplayedGraphGradient, UnplayedPathPen, unplayedPath);
        }

        /// <summary>
        /// Labels mark boundaries, not band centres: "Backswing" at the TakeAway start, "Downswing"
        /// at the DownSwing start, "Impact" at the FollowThrough start.
        /// </summary>
        void DrawSwingPhaseLabels(DrawingContext dc, double taTimePixels, double dsTimePixels, double ftTimePixels)
        {
            DrawPhaseText(dc, taTimePixels, "Backswing");
            DrawPhaseText(dc, dsTimePixels, "Downswing");
            DrawPhaseText(dc, ftTimePixels, "Impact");
        }

        /// <summary>
        /// The bands tile the window edge to edge, and each gets its own GridLinePen outline, so
        /// the shared boundaries show as lines.
        /// </summary>
        void DrawSwingPhaseRects(DrawingContext dc, double startTimePixels, double taTimePixels, double dsTimePixels, double ftTimePixels, double endTimePixels)
        {
            DrawSwingPhaseRect(dc, startTimePixels, taTimePixels, AddressBrush, GridLinePen);
            DrawSwingPhaseRect(dc, taTimePixels, dsTimePixels, BackSwingBrush, GridLinePen);
            DrawSwingPhaseRect(dc, dsTimePixels, ftTimePixels, DownSwingBrush, GridLinePen);
            DrawSwingPhaseRect(dc, ftTimePixels, endTimePixels, FollowThroughBrush, GridLinePen);
        }

        void DrawPhaseText(DrawingContext dc, double x, string text)
        {
            // A -90° turn about the anchor makes the text read upward from 2 px above the bottom
            // edge, with the glyphs lying just right of x.
            var angle = -90;
            var point = new Point(x, ActualHeight - 2);

            var trans = new RotateTransform(angle);
            trans.CenterX = point.X;
            trans.CenterY = point.Y;

            dc.PushTransform(trans);
            dc.DrawText(GetFormattedText(text), point);
            dc.Pop();
        }

        /// <summary>
        /// Every label and value uses 11-unit Arial in white at alpha 180 of 255, so the text is
        /// partly transparent over the bands.
        /// </summary>
        FormattedText GetFormattedText(string valueText)
        {
            return new FormattedText(
              valueText,
              _culture,
              FlowDirection.LeftToRight,
              new Typeface("Arial"),
              11,
              new SolidColorBrush(Color.FromArgb(180, 255, 255, 255))
              );
        }

        void DrawGolferImage(DrawingContext dc, double timePixels, ImageSource bitmap)
        {
            var height = ActualHeight;
            // The 40×40 image is centred on x and ends 1 px above the bottom. For x = 100 and
            // height 200, it covers x 80–120 and y 159–199.
            var rect = new Rect(timePixels - 20, height - 40 - 1, 40, 40);
            dc.PushOpacity(0.30);
            dc.DrawImage(bitmap, rect);
            dc.Pop();
        }

        /// <summary>
        /// Bands run the full control height; Rect built from two points normalises them, so an end
        /// left of the start still gives a positive width.
        /// </summary>
        void DrawSwingPhaseRect(DrawingContext dc, double startPixels, double endPixels, Brush fill, Pen stroke)
        {
            var topLeftPoint = new Point(startPixels, 0);
            var bottomRightPoint = new Point(endPixels, ActualHeight);
            var rect = new Rect(topLeftPoint, bottomRightPoint);
            dc.DrawRectangle(fill, stroke, rect);
        }

        /// <summary>
        /// Keeps samples from the current index onward, including the shared sample at that index.
        /// </summary>
        static List<RotationalForceInputSample> GetUnplayedSamples(RotationalForceVisualFrameData fd, IEnumerable<RotationalForceInputSample> graphData)
        {
            return graphData.Where((s, i) => i >= fd.CurrentGraphDataIndex).ToList();
        }

        /// <summary>
        /// Keeps samples up to and including the current index.
        /// </summary>
        static List<RotationalForceInputSample> GetPlayedSamples(RotationalForceVisualFrameData fd, IEnumerable<RotationalForceInputSample> graphData)
        {
            return graphData.Where((s, i) => i <= fd.CurrentGraphDataIndex
              ).ToList();
        }

        /// <summary>
        /// Works on a clone so the template brush bound to the property is never changed; only the
        /// clone's StartPoint and EndPoint are moved.
        /// </summary>
        LinearGradientBrush UpdateStretchedGradient(LinearGradientBrush stretchedBrush, RotationalForceVisualFrameData frameData, RotationalForceVisualInterframeData interframeData)
        {
            if (stretchedBrush == null)
                return null;
            var clone = stretchedBrush.Clone();


            var personWeight = interframeData.PersonWeight;
            // The gradient runs vertically from the y of 1.5× PersonWeight down to the y of zero
            // force. With PersonWeight 80, it spans force 120 at StartPoint to force 0 at
            // EndPoint.
            var forceMax = 1.5 * personWeight;
            var forceMin = 0 * personWeight;
            clone.StartPoint = new Point(0, RotationalForceToPixelsY(forceMax, interframeData));
            clone.EndPoint = new Point(0, RotationalForceToPixelsY(forceMin, interframeData));
            return clone;
        }

        /// <summary>
        /// Passes the force, the values of ScaleMin and ScaleMax, and the current ActualHeight to
        /// RotationalForceGraphHelper.RotForceToPixelsY.
        /// </summary>
        double RotationalForceToPixelsY(double rotForce, RotationalForceVisualInterframeData ifd)
        {
            return RotationalForceGraphHelper.RotForceToPixelsY(rotForce, ifd.ScaleMin.Value, ifd.ScaleMax.Value, ActualHeight);
        }

        /// <summary>
        /// Combines the time and force mappings, so each sample lands in the same space as the
        /// bands and labels.
        /// </summary>
        Point GraphPointToPixels(RotationalForceInputSample sample, RotationalForceVisualInterframeData ifd)
        {
            return new Point(TimeToPixelsX(sample.Time, ifd), RotationalForceToPixelsY(sample.Value, ifd));
        }

        /// <summary>
        /// Builds a filled outline for the samples that starts and ends on the zero-force level, so
        /// the fill reaches down to the baseline. An empty or null list gives null.
        /// </summary>
        StreamGeometry GetPathGeometry(List<RotationalForceInputSample> samples, RotationalForceVisualInterframeData ifd)
        {
            if (samples == null || samples.Count == 0)
                return null;
            var first = samples.First();
            var last = samples.Last();

            // Both ends are set to zero force so the figure begins and ends on the baseline.
            first.Value = 0;
            last.Value = 0;

            var data = new StreamGeometry();
            using (var context = data.Open())
            {
                // The figure is filled but not closed; the fill joins the last point back to the
                // first, and because both sit at zero force, the fill closes along the baseline.
                context.BeginFigure(GraphPointToPixels(first, ifd), true, false);
                for (int i = 0; i < samples.Count; i++)
                {
                    var sample = samples[i];
                    var p = GraphPointToPixels(sample, ifd);
                    context.LineTo(p, true, true);
                }

                // The final segment returns to the zero-force end point after the loop has visited
                // every sample.
                context.LineTo(GraphPointToPixels(last, ifd), true, true);
                context.Close();
            }
            data.Freeze();
            return data;
        }

        /// <summary>
        /// Looks the key up in this control's Resources and fails with ArgumentException when it
        /// yields null; a value of another type fails at the cast instead.
        /// </summary>
        Pen GetOptimizedPen(string resourceName)
        {
            var brush = (Pen)Resources[resourceName];
            if (brush == null)
                throw new ArgumentException("Could not find brush: " + resourceName);
            Optimize(brush);
            return brush;
        }

        Brush GetOptimizedBrush(string resourceName)
        {
            var brush = (Brush)Resources[resourceName];
            if (brush == null)
                throw new ArgumentException("Could not find brush: " + resourceName);
            Optimize(brush);
            return brush;
        }

        /// <summary>
        /// Asks WPF to cache the brush's rendered content via the RenderOptions caching hint.
        /// </summary>
        static void Optimize(Brush brush)
        {
            RenderOptions.SetCachingHint(brush, CachingHint.Cache);
        }

        static void Optimize(Pen pen)
        {
            RenderOptions.SetCachingHint(pen, CachingHint.Cache);
        }

        /// <summary>
        /// Converts raw input into the shared per-graph values and a list of frames, one per sample
        /// in the time window.
        /// </summary>
        static void ToPresentationData(RotationalForceVisualData input,
                                       out IEnumerable<RotationalForceVisualFrame> frames,
                                       out RotationalForceVisualInterframeData interframeData)
        {
            // The window opens 0.5 s before the takeaway and closes 1 s after the downswing ends.
            // With TakeAway.Start 2.0 s and DownSwing.End 3.2 s, it keeps samples from 1.5 s to
            // 4.2 s inclusive.
            var startTime = input.TakeAway.Start - TimeSpan.FromSeconds(0.5);
            var endTime = input.DownSwing.End + TimeSpan.FromSeconds(1);
            var allSamples = input.Data.Where(s => s.Time >= startTime && s.Time <= endTime).ToList();
            var values = allSamples.Select(s => s.Value);
            // Max, min and maximum absolute force come from the trimmed window only, not from the
            // whole recording.
            var forceMaxAbs = values.Max(val => Math.Abs(val));
            var forceMax = values.Max();
            var forceMin = values.Min();
            // ScaleMax and ScaleMin carry the window's largest and smallest force for the y
            // mapping; their times are the last and first sample times. First and Last throw when
            // no sample falls inside the window.
            interframeData = new RotationalForceVisualInterframeData()
            {
                GraphData = allSamples,
                MaxAbsoluteForce = forceMaxAbs,
                MaxForce = forceMax,
                MinForce = forceMin,
                TakeAway = input.TakeAway,
                DownSwing = input.DownSwing,
                FollowThrough = input.FollowThrough,
                StartTime = startTime,
                EndTime = endTime,
                ScaleMax = new RotationalForceInputSample() { Time = allSamples.Last().Time, Value = forceMax },
                ScaleMin = new RotationalForceInputSample() { Time = allSamples.First().Time, Value = forceMin },
                PersonWeight = input.PersonWeight,
            };

            // Each frame takes its sample's time and that sample's position in GraphData, the
            // index RenderFrame uses to split played from unplayed.
            frames = allSamples
              .Select((sample, i) => new RotationalForceVisualFrame(sample.Time, new RotationalForceVisualFrameData(i)))
              .ToList();
        }

        /// <summary>
        /// Passes the time in seconds, the window's StartTime and EndTime, and the range 0 to
        /// ActualWidth to MathUtils.Lerp; every x coordinate in a frame goes through here.
        /// </summary>
        double TimeToPixelsX(TimeSpan time, RotationalForceVisualInterframeData ifd)
        {
            return MathUtils.Lerp(time.TotalSeconds, ifd.StartTime.TotalSeconds, ifd.EndTime.TotalSeconds, 0, ActualWidth);
        }

        /// <summary>
        /// Clears only the field; the cache is rebuilt lazily on the next OnRender when
        /// RotationalData is set.
        /// </summary>
        public void ResetCache()
        {
            _framesCacheEngine = null;
        }

        #endregion
    }
}
