/*
 * Draws a COG path of timed 2D position samples, scaled to the element's actual size, in one of
 * two modes chosen by the data's DoPreCacheData flag. In cached mode a
 * DrawingGroupFramesCacheEngine is built once, with one frame key per sample, and RenderFrame
 * draws each frame as a frozen DrawingGroup; OnRender then draws the frame chosen for the current
 * Position. In live mode each render appends the incoming samples to a rolling trail, trims it to
 * MaxTrailDuration and draws the trail with a circle at the newest sample. Both modes keep state
 * in fields that ResetCache clears when the data or the render size changes, and the cache is
 * rebuilt on the next render. All coordinates pass through PositionToPixels, which maps meters to
 * pixels using Dimensions and the actual size.
 */
#region Using Directives

using TelnoRen.Common.Types;
using TelnoRen.Common.Units;
using TelnoRen.Present.GUI.UserControls.DataBoxes.CacheEngine;
using TelnoRen.Services.Logging;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Extensions;
using TelnoRen.ViewModel.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

#endregion

namespace TelnoRen.Present.GUI.UserControls.DataBoxes.COG.COGPathVisual
{
	public class COGPathVisualHost : FrameworkElement
	{
		#region Public Dependency Properties

		/// <summary>
		/// Every change re-renders because of AffectsRender; in cached mode OnRender passes this
		/// value to the frame cache to pick the frame, while live mode does not read it.
		/// </summary>
		public static readonly DependencyProperty PositionProperty =
			DependencyProperty.Register("Position", typeof(TimeSpan), typeof(COGPathVisualHost),
			                            new FrameworkPropertyMetadata(default(TimeSpan), FrameworkPropertyMetadataOptions.AffectsRender));

		/// <summary>
		/// A new value changes the desired size, because MeasureOverride reads its Dimensions, and
		/// the change callback drops both the frame cache and the live trail so nothing from the
		/// previous data is drawn.
		/// </summary>
		public static readonly DependencyProperty COGPathDataProperty =
			DependencyProperty.Register("COGPathData", typeof(COGPathVisualData), typeof(COGPathVisualHost),
			                            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsMeasure |
			                                                                FrameworkPropertyMetadataOptions.AffectsArrange |
			                                                                FrameworkPropertyMetadataOptions.AffectsRender,
			                                                          HandleCOGPathDataChanged));

		public static readonly DependencyProperty ActiveCopCircleFillBrushProperty =
			DependencyProperty.Register("ActiveCopCircleFillBrush", typeof(Brush), typeof(COGPathVisualHost),
			                            new FrameworkPropertyMetadata(new SolidColorBrush(Colors.White), FrameworkPropertyMetadataOptions.AffectsRender));

		public static readonly DependencyProperty InactiveCopCircleFillBrushProperty =
			DependencyProperty.Register("InactiveCopCircleFillBrush", typeof(Brush), typeof(COGPathVisualHost),
			                            new FrameworkPropertyMetadata(new SolidColorBrush(Colors.Gray), FrameworkPropertyMetadataOptions.AffectsRender));

		public static readonly DependencyProperty CopCircleStrokeBrushProperty =
			DependencyProperty.Register("CopCircleStrokeBrush", typeof(Brush), typeof(COGPathVisualHost),
			                            new FrameworkPropertyMetadata(new SolidColorBrush(Colors.White), FrameworkPropertyMetadataOptions.AffectsRender));

		public static readonly DependencyProperty NotPlayedPathBrushProperty =
			DependencyProperty.Register("NotPlayedPathBrush", typeof(Brush), typeof(COGPathVisualHost),
			                            new FrameworkPropertyMetadata(new SolidColorBrush(Colors.DarkGray), FrameworkPropertyMetadataOptions.AffectsRender));

		public static readonly DependencyProperty PlayedPathBrushProperty =
			DependencyProperty.Register("PlayedPathBrush", typeof(Brush), typeof(COGPathVisualHost),
			                            new FrameworkPropertyMetadata(new SolidColorBrush(Colors.White), FrameworkPropertyMetadataOptions.AffectsRender));

		/// <summary>
		/// Both trail colors are read at draw time by DrawTrailPath for the gradient; their change
		/// callbacks also rebuild the 16-step palette.
		/// </summary>
		public static readonly DependencyProperty TrailHeadColorProperty =
			DependencyProperty.Register("TrailHeadColor", typeof(Color), typeof(COGPathVisualHost),
			                            new FrameworkPropertyMetadata(Colors.Orange, FrameworkPropertyMetadataOptions.AffectsRender, HandleTrailHeadColorChanged));

		public static readonly DependencyProperty TrailTailColorProperty =
			DependencyProperty.Register("TrailTailColor", typeof(Color), typeof(COGPathVisualHost),
			                            new FrameworkPropertyMetadata(Colors.White, FrameworkPropertyMetadataOptions.AffectsRender, HandleTrailTailColorChanged));

		/// <summary>
		/// Trail window: live mode drops samples further than this before the newest one, and
		/// cached mode draws as trail only the samples within this span before the current one.
		/// </summary>
		public static readonly DependencyProperty MaxTrailDurationProperty =
			DependencyProperty.Register("MaxTrailDuration", typeof(TimeSpan), typeof(COGPathVisualHost),
			                            new FrameworkPropertyMetadata(TimeSpan.FromMilliseconds(1000), FrameworkPropertyMetadataOptions.AffectsRender));

		#endregion Public Dependency Properties

		#region Private Instance Fields & Constructor

		/// <summary>
		/// Kept in timestamp order, since DrawLiveSample only appends samples newer than the
		/// current last one and trimming removes from the front.
		/// </summary>
		private readonly List<COGPointSample> _liveTrailSamples;

		/// <summary>
		/// Null until the first cached render and again after each ResetCache; OnRender rebuilds it
		/// lazily from the current data.
		/// </summary>
		private DrawingGroupFramesCacheEngine<CopFrameData, CopInterframeData> _cachedPlaybackFrames;
		private BrushPalette _trailPalette;

		public COGPathVisualHost()
		{
			_liveTrailSamples = new List<COGPointSample>();

			// Change callbacks do not run for default values, so the palette is built here from
			// the default head and tail colors.
			UpdateTrailPalette(TrailHeadColor, TrailTailColor);
		}

		#endregion Private Instance Fields & Constructor

		#region Event Handlers: HandleCOGPathDataChanged()

		/// <summary>
		/// Runs each time a new data object is set, so cached frames and live samples never mix old
		/// and new data.
		/// </summary>
		private static void HandleCOGPathDataChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (d is COGPathVisualHost copPathVisualHost)
			{
				copPathVisualHost.ResetCache();
			}
		}

		#endregion Event Handlers: HandleCOGPathDataChanged()

		#region Public Properties

		[System.ComponentModel.Category("Data")]
		public TimeSpan Position
		{
			get { return (TimeSpan)GetValue(PositionProperty); }
			set { SetValue(PositionProperty, value); }
		}

		[System.ComponentModel.Category("Data")]
		public COGPathVisualData COGPathData
		{
			get { return (COGPathVisualData)GetValue(COGPathDataProperty); }
			set { SetValue(COGPathDataProperty, value); }
		}

		[System.ComponentModel.Category("Appearance")]
		public Brush CopCircleStrokeBrush
		{
			get { return (Brush)GetValue(CopCircleStrokeBrushProperty); }
			set { SetValue(CopCircleStrokeBrushProperty, value); }
		}

		[System.ComponentModel.Category("Appearance")]
		public Brush ActiveCopCircleFillBrush
		{
			get { return (Brush)GetValue(ActiveCopCircleFillBrushProperty); }
			set { SetValue(ActiveCopCircleFillBrushProperty, value); }
		}

		[System.ComponentModel.Category("Appearance")]
		public Brush InactiveCopCircleFillBrush
		{
			get { return (Brush)GetValue(InactiveCopCircleFillBrushProperty); }
			set { SetValue(InactiveCopCircleFillBrushProperty, value); }
		}

		[System.ComponentModel.Category("Appearance")]
		public Brush NotPlayedPathBrush
		{
			get { return (Brush)GetValue(NotPlayedPathBrushProperty); }
			set { SetValue(NotPlayedPathBrushProperty, value); }
		}

		[System.ComponentModel.Category("Appearance")]
		public Brush PlayedPathBrush
		{
			get { return (Brush)GetValue(PlayedPathBrushProperty); }
			set { SetValue(PlayedPathBrushProperty, value); }
		}

		[System.ComponentModel.Category("Appearance")]
		public Color TrailHeadColor
		{
			get { return (Color)GetValue(TrailHeadColorProperty); }
			set { SetValue(TrailHeadColorProperty, value); }
		}

		[System.ComponentModel.Category("Appearance")]
		public Color TrailTailColor
		{
			get { return (Color)GetValue(TrailTailColorProperty); }
			set { SetValue(TrailTailColorProperty, value); }
		}

		[System.ComponentModel.Category("Appearance")]
		public TimeSpan MaxTrailDuration
		{
			get { return (TimeSpan)GetValue(MaxTrailDurationProperty); }
			set { SetValue(MaxTrailDurationProperty, value); }
		}

		#endregion Public Properties

		#region Rendering Methods: OnRenderSizeChanged(), OnRender(), 

		protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
		{
			// Cached frames contain pixel coordinates computed from ActualWidth and ActualHeight,
			// so they are stale after a resize; clearing them here makes the next OnRender rebuild
			// them at the new size.
			ResetCache();
			base.OnRenderSizeChanged(sizeInfo);
		}

		protected override void OnRender(DrawingContext dc)
		{
			if (COGPathData == null)
			{
				return;
			}

			// The data object picks the mode: pre-cached playback draws the frame for Position,
			// otherwise the samples are treated as a live feed.
			if (COGPathData.DoPreCacheData)
			{
				// only initialize this on the first render
				if (_cachedPlaybackFrames == null)
				{
					_cachedPlaybackFrames = CreateCachedPlaybackFrames(COGPathData);
				}

				DrawCachedData(dc, Position);
			}
			else
			{
				// render last point with trail of previous samples
				DrawLiveSample(dc, COGPathData.PointSamples);
			}
		}

		/// <summary>
		/// BinarySearchIndexOfNearestBy relies on PointSamples being sorted by timestamp;
		/// PathStartTime and PathEndTime become the indices of the nearest samples, which bound the
		/// played and unplayed lines in every frame.
		/// </summary>
		private DrawingGroupFramesCacheEngine<CopFrameData, CopInterframeData> CreateCachedPlaybackFrames(COGPathVisualData cogPathData)
		{
			IEnumerable<COGPathFrameSample> playbackFrameSamples = ToPresentationData(cogPathData.PointSamples);

			int copPathStartIndex = cogPathData.PointSamples.BinarySearchIndexOfNearestBy(s => s.Timestamp.Ticks, cogPathData.PathStartTime.Ticks);
			int copPathEndIndex = cogPathData.PointSamples.BinarySearchIndexOfNearestBy(s => s.Timestamp.Ticks, cogPathData.PathEndTime.Ticks);
			var interfameData = new CopInterframeData(cogPathData.PointSamples, copPathStartIndex, copPathEndIndex);

			// The engine gets this element, the RenderFrame callback, one keyed frame sample per
			// point and the shared interframe data, and hands out the DrawingGroup for a given
			// time.
			var createCachedPlaybackFrames = new DrawingGroupFramesCacheEngine<CopFrameData, CopInterframeData>(this, RenderFrame, playbackFrameSamples, interfameData);

			return createCachedPlaybackFrames;
		}

		private void DrawLiveSample(DrawingContext dc, ICollection<COGPointSample> copSamples)
		{
			if (copSamples.IsNullOrEmpty())
			{
				return;
			}

			// Samples build up across renders, so the trail can reach back past the current batch.
			// ResetCache is the only thing that clears them. Only samples newer than the trail's
			// last sample are appended, so a re-render of the same batch adds nothing.
			bool hasTrail = _liveTrailSamples.Count > 0;
			TimeSpan lastTrailTimestamp = hasTrail ? _liveTrailSamples.Last().Timestamp : TimeSpan.Zero;
			// For example, with a trail ending at 400 ms and a batch at 380, 400 and 420 ms, only
			// the 420 ms sample is appended.
			_liveTrailSamples.AddRange(copSamples.Where(s => !hasTrail || s.Timestamp > lastTrailTimestamp));

			TrimTrailToMaxDuration(_liveTrailSamples, MaxTrailDuration);

			double requestedCopCircleRadius, trailThicknessMin, trailThicknessMax, strokeThickness;

			// copCircle drawn at end of Trail
			DrawingHelpers.GetCopSizes(ActualHeight, out requestedCopCircleRadius, out trailThicknessMin, out trailThicknessMax, out _, out strokeThickness);

			DrawTrailPath(dc, _liveTrailSamples, trailThicknessMin, trailThicknessMax);

			// The newest trail sample gets the circle, always with the active fill brush in live
			// mode.
			DrawCopCircle(dc, _liveTrailSamples.LastOrDefault(), requestedCopCircleRadius, strokeThickness, ActiveCopCircleFillBrush, CopCircleStrokeBrush);
		}

		private void DrawCopCircle(DrawingContext dc, COGPointSample sample, double pointSize, double strokeThickness, Brush fillBrush, Brush strokeBrush)
		{
			if (sample == null)
			{
				return;
			}

			Point pos = PositionToPixels(sample.Position);

			var pen = new Pen(strokeBrush, strokeThickness);

			// The same radius is used for both axes, so the marker is a circle centered on the
			// sample's pixel position.
			dc.DrawEllipse(fillBrush, pen, pos, pointSize, pointSize);
		}

		private static void TrimTrailToMaxDuration(List<COGPointSample> liveTrail, TimeSpan maxDuration)
		{
			while (true)
			{
				// This needs a non-empty list. The only caller leaves at least one sample in the
				// list. A single sample gives a span of zero, so the loop always ends.
				TimeSpan now = liveTrail.Last().Timestamp;
				TimeSpan then = liveTrail.First().Timestamp;

				TimeSpan sampleDuration = now - then;

				// For example, with samples at 0, 300, 600, 900 and 1200 ms and a 1000 ms limit,
				// the span is 1200 ms, so the 0 ms sample is dropped; the new span of 900 ms ends
				// the loop.
				bool shouldDrop = sampleDuration > maxDuration;

				if (!shouldDrop)
				{
					break;
				}

				liveTrail.RemoveAt(0);
			}
		}

		private void DrawCachedData(DrawingContext dc, TimeSpan time)
		{
			if (_cachedPlaybackFrames == null)
			{
				return;
			}

			// Any exception from frame lookup or drawing is logged as a warning and this render
			// pass draws nothing, so the failure does not leave OnRender.
			try
			{
				DrawingGroup pathDrawingGroup = _cachedPlaybackFrames.GetDrawingGroup(time);

				dc.DrawDrawing(pathDrawingGroup);
			}
			catch (Exception e)
			{
				Log.Present.Warn($"{nameof(COGPathVisualHost)}.{nameof(DrawCachedData)}(): {e.ToString()}");
			}
		}

		/// <summary>
		/// Frame callback for the cache engine: draws the played and unplayed path, the fading
		/// trail and the circle for the sample at the frame's index, and returns null when the
		/// frame or path data is missing or empty.
		/// </summary>
		private DrawingGroup RenderFrame(CopFrameData frameData, CopInterframeData interframeData)
		{
			if (frameData == null || interframeData == null || interframeData.CopPath.IsNullOrEmpty())
			{
				return null;
			}

			IList<COGPointSample> path = interframeData.CopPath;
			int currentIndex = frameData.CurrentCopPathIndex;
			int copPathStartIndex = interframeData.CopPathStartIndex;
			int copPathEndIndex = interframeData.CopPathEndIndex;

			// The played list keeps indices up to and including the current one, and the unplayed
			// list keeps it onward, so both lines include the current sample and meet there.
			List<COGPointSample> playedTrimmedSamples = path.TakeRange(copPathStartIndex, copPathEndIndex, (e, i) => i <= currentIndex).ToList();
			List<COGPointSample> notPlayedTrimmedSamples = path.TakeRange(copPathStartIndex, copPathEndIndex, (e, i) => i >= currentIndex).ToList();

			TimeSpan now = path[currentIndex].Timestamp;
			// For example, with sample i at i×10 ms, current index 50 and a 200 ms
			// MaxTrailDuration, now is 500 ms, trailBegin is 30 and trailLength 20, so the trail
			// is the last 20 played samples.
			int trailBegin = interframeData.CopPath.FirstIndexBy(s => s.Timestamp >= now - MaxTrailDuration);
			int trailLength = currentIndex - trailBegin;
			var trailSamples = playedTrimmedSamples.Where((s, i) => i >= playedTrimmedSamples.Count - trailLength).ToList();

			double requestedActiveCopCircleRadius, trailThicknessMin, trailThicknessMax, strokeThickness;

			// circle is drawn separately, thus radius is used in place of diameter
			// trail thicknesses used in place of diameters
			DrawingHelpers.GetCopSizes(ActualHeight, out requestedActiveCopCircleRadius, out trailThicknessMin, out trailThicknessMax, out _, out strokeThickness);

			StreamGeometry playedPathGeometry = GetPathGeometry(playedTrimmedSamples);
			StreamGeometry notPlayedGeometry = GetPathGeometry(notPlayedTrimmedSamples);

			var result = new DrawingGroup();

			using (DrawingContext drawingContext = result.Open())
			{
				// Set up pens for 'traversed' and 'not-yet-traversed' lines
				var playedPathPen = new Pen(PlayedPathBrush, trailThicknessMin);
				var notPlayedPathPen = new Pen(NotPlayedPathBrush, trailThicknessMin);

				// Draw played/unplayed geometries
				drawingContext.DrawGeometry(null, playedPathPen, playedPathGeometry);
				drawingContext.DrawGeometry(null, notPlayedPathPen, notPlayedGeometry);

				DrawTrailPath(drawingContext, trailSamples, trailThicknessMin, trailThicknessMax);

				// The fill tells whether the current sample lies within the path's start and end
				// indices: active fill inside the range, inactive fill outside it.
				bool isCircled = currentIndex >= copPathStartIndex && currentIndex <= copPathEndIndex;

				Brush fillBrush = isCircled ? ActiveCopCircleFillBrush : InactiveCopCircleFillBrush;

				// Draw active COG point (circle)
				DrawCopCircle(drawingContext, path[currentIndex], requestedActiveCopCircleRadius, strokeThickness, fillBrush, CopCircleStrokeBrush);

				drawingContext.Close();
			}

			// Freezing makes the finished group immutable, so the cache can draw the same frame
			// again without change tracking.
			result.Freeze();

			return result;
		}

		private void DrawTrailPath(DrawingContext dc, IList<COGPointSample> trailSamples, double minThickness, double maxThickness)
		{
			// don't attempt to draw an empty collection
			if (dc == null || trailSamples.IsNullOrEmpty())
			{
				return;
			}

			Point start = PositionToPixels(trailSamples.First().Position);
			Point end = PositionToPixels(trailSamples.Last().Position);

			// Head color sits at offset 0 and tail color at offset 1; with no start or end point
			// given, the brush's defaults apply.
			var stops = new GradientStopCollection(new[] { new GradientStop(TrailHeadColor, 0.0), new GradientStop(TrailTailColor, 1.0) });
			Brush trailGradient = new LinearGradientBrush(stops);
			
			// The pen uses the mean of both thicknesses, for example 4 for a min of 2 and a max of
			// 6.
			var trailPen = new Pen(trailGradient, (maxThickness + minThickness) / 2);

			StreamGeometry pathGeometry = GetPathGeometry(trailSamples);
			
			dc.DrawGeometry(null, trailPen, pathGeometry);
		}

		/// <summary>
		/// Builds one open figure through all samples in order, joined by smooth stroked line
		/// segments, and returns null for a null or empty list; one sample gives a figure with only
		/// its start point.
		/// </summary>
		private StreamGeometry GetPathGeometry(IList<COGPointSample> samples)
		{
			if (samples == null || samples.Count == 0)
			{
				return null;
			}

			var geometry = new StreamGeometry();

			using (StreamGeometryContext ctx = geometry.Open())
			{
				ctx.BeginFigure(PositionToPixels(samples[0].Position), isFilled: true, isClosed: false);

				for (int i = 1; i < samples.Count; i++)
				{
					COGPointSample sample = samples[i];
					var point = PositionToPixels(sample.Position);
					ctx.LineTo(point, isStroked: true, isSmoothJoin: true);
				}

				ctx.Close();
			}

			// Frozen geometry is immutable, which lets it be placed in the frozen frame
			// DrawingGroup built by RenderFrame.
			geometry.Freeze();

			return geometry;
		}

		private static void OptimizeBrushRendering(Brush brush)
		{
			RenderOptions.SetCachingHint(brush, CachingHint.Cache);
		}

		#endregion Rendering Methods

		#region Utility Methods: ToPresentationData(), 

		/// <summary>
		/// Each frame key carries its sample's timestamp and index, so RenderFrame can find the
		/// sample from the index; ToList evaluates the projection once.
		/// </summary>
		private static IEnumerable<COGPathFrameSample> ToPresentationData(IList<COGPointSample> samples)
		{
			return samples.Select((cogPoint, i) => new COGPathFrameSample(cogPoint.Timestamp, new CopFrameData(i))).ToList();
		}

		#endregion Utility Methods: ToPresentationData(), 

		#region Layout Methods: MeasureOverride()

		/// <summary>
		/// Desired size uses the data's dimensions in millimeters as device-independent units, for
		/// example 490 by 250 for 0.49 m by 0.25 m; without data it asks for 980 by 500, and the
		/// available size is not used.
		/// </summary>
		protected override Size MeasureOverride(Size availableSize)
		{
			if (COGPathData != null)
			{
				SIDistance x = COGPathData.Dimensions.X;
				return new Size(x.Millimeters, COGPathData.Dimensions.Y.Millimeters);
			}
			else
			{
				return new Size(980, 500);
			}
		}

		#endregion Layout Methods: MeasureOverride()

		#region Conversion Utility Methods: PositionToPixels()

		/// <summary>
		/// Scales each axis separately, so the aspect ratio follows the element's actual size. For
		/// example, 980 px across a 0.49 m width gives 2000 px per meter, and an X of 0.1 m maps to
		/// 200 px; Y is not flipped, so larger Y values are drawn lower.
		/// </summary>
		private Point PositionToPixels(SIDistance2D pos)
		{
			// convert dimensions per meter to pixels per meter
			SIDistance2D convDims = COGPathData.Dimensions;
			var actualSize = new Point(ActualWidth, ActualHeight);
			var pxPerMeter = new Point(actualSize.X / convDims.X.Meters, actualSize.Y / convDims.Y.Meters);

			// convert the position in meters to position in pixels 
			Point metersPoint = pos.Meters;
			return new Point(metersPoint.X * pxPerMeter.X, metersPoint.Y * pxPerMeter.Y);
		}

		#endregion Conversion Utility Methods: PositionToPixels()

		#region Utility: ResetCache()

		/// <summary>
		/// Clears both mode states at once; the next OnRender rebuilds the frame cache when
		/// pre-caching is on, or starts a new live trail.
		/// </summary>
		private void ResetCache()
		{
			_cachedPlaybackFrames = null;

			_liveTrailSamples.Clear();
		}

		#endregion Utility: ResetCache()

		#region Event Handlers: HandleTrailHeadColorChanged(), HandleTrailTailColorChanged()

		/// <summary>
		/// Rebuilds the palette with the new head color and the current tail color.
		/// </summary>
		private static void HandleTrailHeadColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (d is COGPathVisualHost copPath)
			{
				copPath.UpdateTrailPalette((Color)e.NewValue, copPath.TrailTailColor);
			}
		}

		private void UpdateTrailPalette(Color trailHeadColor, Color trailTailColor)
		{
			// The palette has 16 steps running from head color to tail color.
			_trailPalette = BrushPalette.CreateLinear(trailHeadColor, trailTailColor, 16);
		}

		/// <summary>
		/// Rebuilds the palette with the current head color and the new tail color.
		/// </summary>
		private static void HandleTrailTailColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (d is COGPathVisualHost copPath)
			{
				copPath.UpdateTrailPalette(copPath.TrailHeadColor, (Color)e.NewValue);
			}
		}

		#endregion Event Handlers: HandleTrailHeadColorChanged(), HandleTrailTailColorChanged()
	}
}
