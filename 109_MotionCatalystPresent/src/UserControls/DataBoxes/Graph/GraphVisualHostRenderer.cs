/*
 * Draws one frame of a time-series graph into a frozen DrawingGroup. The constructor copies
 * brushes, pens, font settings and DPI from a GraphVisualHost once, and uses ThreadLocal to create
 * one GlyphRunTextDrawer per thread. RenderFrame needs the left series and splits it at the
 * current sample into a played and an unplayed area; GetPathGeometry builds each area as a
 * polyline closed down to the Y-axis zero line. A right series, when given, only has its ranges
 * checked and adds its value to the label drawn beside a circle at the current left point.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using MelraLin.Utils.Math;
using MelraLin.Utils.Types;
using MelraLin.Utils.Extensions;
using MelraLin.WpfFramework.Helpers;

using MotionCatalyst.Present.UserControls.DataBoxes.Graph.Types;

using TelnoRen.ViewModel.Interfaces;
using Point = System.Windows.Point;
using Size = System.Windows.Size;

namespace MotionCatalyst.Present.UserControls.DataBoxes.Graph
{
    internal class GraphVisualHostRenderer
    {
        /// <summary>
        /// Each thread gets its own drawer, built on first use from the same glyph typeface, font
        /// size and PixelsPerDip.
        /// </summary>
        private readonly ThreadLocal<GlyphRunTextDrawer> _naiveGlyphRunTextDrawer;

        public GraphVisualHostRenderer(GraphVisualHost graphVisualHost)
        {
            // DPI is read once here, and label glyphs use this value for the whole life of the
            // renderer.
            Dpi = VisualTreeHelper.GetDpi(graphVisualHost);
            GraphDataLeft = graphVisualHost.GraphDataLeft;
            GraphDataRight = graphVisualHost.GraphDataRight;

            GraphPlayedFillBrushLeft = graphVisualHost.GraphPlayedFillBrushLeft;
            GraphPlayedFillBrushRight = graphVisualHost.GraphPlayedFillBrushRight;
            GraphUnplayedFillBrushLeft = graphVisualHost.GraphUnplayedFillBrushLeft;
            GraphUnplayedFillBrushRight = graphVisualHost.GraphUnplayedFillBrushRight;
            PlayedGraphStrokePen = graphVisualHost.PlayedGraphStrokePen;
            UnplayedGraphStrokePen = graphVisualHost.UnplayedGraphStrokePen;

            PointFillBrush = graphVisualHost.PointFillBrush;
            PointStrokePen = graphVisualHost._pointStrokePen;

            PointTextFontBrush = graphVisualHost.PointTextFontBrush;
            PointTextFontFamily = graphVisualHost.PointTextFontFamily;
            PointTextFontSize = graphVisualHost.PointTextFontSize;

            var typeface = new Typeface(PointTextFontFamily, FontStyles.Normal, FontWeights.Normal, FontStretches.Normal,
                FallbackFontFamily);
            GlyphTypeface glyphTypeFace;
            // Glyphs come from the requested family or the Arial fallback; if neither gives a
            // glyph typeface, the renderer cannot be built.
            if (!typeface.TryGetGlyphTypeface(out glyphTypeFace))
            {
                throw new InvalidOperationException("TryGetGyphTypeface").AddVar(() => PointTextFontFamily);
            }
            _naiveGlyphRunTextDrawer = new ThreadLocal<GlyphRunTextDrawer>(() =>
                new GlyphRunTextDrawer(glyphTypeFace, PointTextFontSize, (float) Dpi.PixelsPerDip));

            IndicatorCircleDiameter = graphVisualHost.IndicatorCircleDiameter;
        }

        public DpiScale Dpi { get; }
        public GraphVisualHostData GraphDataLeft { get; }
        public GraphVisualHostData GraphDataRight { get; }
        public Brush GraphPlayedFillBrushLeft { get; }
        public Brush GraphPlayedFillBrushRight { get; }
        public Brush GraphUnplayedFillBrushLeft { get; }
        public Brush GraphUnplayedFillBrushRight { get; }
        public double IndicatorCircleDiameter { get; }
        public Pen PlayedGraphStrokePen { get; }
        public Brush PointFillBrush { get; }
        public Pen PointStrokePen { get; }
        public Brush PointTextFontBrush { get; }
        public FontFamily PointTextFontFamily { get; }
        public double PointTextFontSize { get; }
        public Pen UnplayedGraphStrokePen { get; }
        private static readonly CultureInfo Culture = CultureInfo.InvariantCulture;
        private static readonly FontFamily FallbackFontFamily = new FontFamily("Arial");

        private bool RenderFrameLeftOrRightPlot(DrawingContext dc, bool drawGraph,
            FrameData frameData,
            InterframeData interframeData, Brush playedBrush, Brush unplayedBrush, out Rect bounds, Size renderSize)
        {
            // With no pixel points there is nothing to draw, so this returns false, and
            // RenderFrame then returns null for the left series.
            if (interframeData.PixelPoints.IsNullOrEmpty())
            {
                bounds = default(Rect);
                return false;
            }

            var graphPlayedFill = playedBrush;
            var graphUnplayedFill = unplayedBrush;
            List<TimeSample<Point>> points = interframeData.PixelPoints;
            // The current sample sits in both ranges so the two areas meet. With 10 points and
            // index 3, played covers 0..3 (4 points) and unplayed covers 3..9 (7 points). The
            // index must lie in 0..Count-1 or ListWithRange throws.
            ListWithRange<TimeSample<Point>> pointsRangePlayed = new ListWithRange<TimeSample<Point>>(points, 0, frameData.CurrentGraphDataIndex + 1);
            ListWithRange<TimeSample<Point>> pointsRangeUnplayed = 
                    new ListWithRange<TimeSample<Point>>(points, frameData.CurrentGraphDataIndex, points.Count);
            bounds = default(Rect);
            // The ranges are built before this check, so an out-of-range index throws even when
            // drawing is skipped.
            if (!drawGraph)
            {
                return false;
            }
            StreamGeometry playedPolyLinePath = GetPathGeometry(pointsRangePlayed, interframeData.GraphVisualHostData.GraphScale, interframeData, renderSize);
            if (playedPolyLinePath != null) bounds.Union(playedPolyLinePath.Bounds);
            StreamGeometry unplayedPolyLinePath = GetPathGeometry(pointsRangeUnplayed, interframeData.GraphVisualHostData.GraphScale, interframeData, renderSize);
            if (unplayedPolyLinePath != null) bounds.Union(unplayedPolyLinePath.Bounds);
            DrawGraph(dc, playedPolyLinePath, unplayedPolyLinePath, graphPlayedFill, graphUnplayedFill);
            return true;
        }

        public DrawingGroup RenderFrame(Size renderSize, FrameData frameDataLeft, 
            FrameData frameDataRight, InterframeData interframeDataLeft, InterframeData interframeDataRight)
        {
            // Only the left brushes are checked; without them no frame is made and the caller gets
            // null.
            if (GraphPlayedFillBrushLeft == null)
            {
                return null;
            }

            if (GraphUnplayedFillBrushLeft == null)
            {
                return null;
            }

            var frame = new DrawingGroup();
            // new Rect() is a zero-size rectangle at the origin, not Rect.Empty, so every union
            // below also takes in (0,0).
            Rect bounds = new Rect();
            using (var dc = frame.Open())
            {

                bool success = RenderFrameLeftOrRightPlot(dc, true, 
                    frameDataLeft, interframeDataLeft,   GraphPlayedFillBrushLeft, GraphUnplayedFillBrushLeft, out var leftBounds, renderSize);
                // A left series with no points ends the whole frame; the using block still closes
                // the DrawingContext.
                if (!success)
                {
                    return null;
                }

                bounds.Union(leftBounds);

                bool hasRightSwing = frameDataRight != null && interframeDataRight != null;

                if (hasRightSwing)
                {
                    // Passing false means the right series is not drawn and its bounds stay
                    // default; it only adds its value to the label.
                    RenderFrameLeftOrRightPlot(dc, false,
                        frameDataRight, interframeDataRight, GraphPlayedFillBrushRight, GraphUnplayedFillBrushRight, out var rightBounds,
                        renderSize);
                    bounds.Union(rightBounds);
                }

                // The label shows the left value, or the left and right values joined by
                // ConcatenateWithSlash when there is a right series.
                var valueL = GraphDataLeft.ValueFormatter(frameDataLeft.Data.Data);
                string valueR = hasRightSwing ? GraphDataRight.ValueFormatter(frameDataRight.Data.Data) :  null;
                string valueCombined = UnitValueLeftRightVM.ConcatenateWithSlash(valueL, valueR);
                
                DrawPointAndLabel(dc, valueCombined, frameDataLeft.PixelPoint, bounds, Dpi);
            }

            // Freezing makes the drawing immutable, so it can be handed to another thread or
            // cached.
            frame.Freeze();
            return frame;
        }

        private static double TimeToPixelsX(TimeSpan time, TimeInterval timeInterval, Size renderSize)
        {
            // Maps the time linearly from the visible interval onto 0..Width. With an interval of
            // 2–6 s and a width of 400, a time of 3 s gives 100.
            return MathUtils.Lerp(time.TotalSeconds, timeInterval.Start.TotalSeconds, timeInterval.End.TotalSeconds, 0, renderSize.Width);
        }

        private static double ValueToPixelsY(double value, GraphScaleParameters graphScale, Size renderSize)
        {
            return GraphHelper.ValueToPixelsY(value, graphScale.MinScale, graphScale.MaxScale, renderSize.Height, graphScale.YAxisZero);
        }

        private void DrawGraph(DrawingContext dc, StreamGeometry playedPath, StreamGeometry unplayedPath, Brush playedGraphGradient,
            Brush unplayedGraphGradient)
        {
            dc.DrawGeometry(playedGraphGradient, PlayedGraphStrokePen, playedPath);
            dc.DrawGeometry(unplayedGraphGradient, UnplayedGraphStrokePen, unplayedPath);
        }

        public void DrawPointAndLabel(DrawingContext dc, string labelText, Point point, Rect bounds, DpiScale dpi)
        {
            // DrawEllipse takes radii, so IndicatorCircleDiameter acts as the radius and the
            // circle is twice that value across.
            dc.DrawEllipse(PointFillBrush, PointStrokePen, point, IndicatorCircleDiameter, IndicatorCircleDiameter);
            DrawPointLabel(dc, labelText, point, bounds, IndicatorCircleDiameter);
        }
    
        private void DrawPointLabel(DrawingContext dc, string labelText, Point point, Rect bounds, double circleDiameter)
        {
            var radius = circleDiameter;
            double pointX = point.X + radius;
            // The label starts right of the point by the radius and above it by the font size plus
            // the radius. A point at (100,50) with radius 4 and font size 12 gives (104,34).
            var labelTextPoint = new Point(pointX, point.Y - PointTextFontSize - radius);
            _naiveGlyphRunTextDrawer.Value.DrawTextInBounds(labelText, labelTextPoint, bounds, PointTextFontBrush, dc);
        }

        private StreamGeometry GetPathGeometry(ListWithRange<TimeSample<Point>> samples, GraphScaleParameters graphScale,
            InterframeData ifd, Size renderSize)
        {
            // A default ListWithRange has a null list. Both this and an empty range return null,
            // so callers skip bounds and drawing.
            if (samples.List == null || samples.Count == 0)
            {
                return null;
            }
            // Puts baseline points at YAxisZero under the first and last sample times, run through
            // the interval and scale, so the area closes onto the zero line.
            var offsetTimeSampleStart = new TimeSample<double>(samples.First.Time, graphScale.YAxisZero);
            var offsetTimeSampleEnd = new TimeSample<double>(samples.Last.Time, graphScale.YAxisZero);

            Point offsetStart = GraphPointToPixels(offsetTimeSampleStart, ifd.Time, graphScale, renderSize);
            Point offsetEnd = GraphPointToPixels(offsetTimeSampleEnd, ifd.Time, graphScale, renderSize);

            var streamGeometry = new StreamGeometry();
            using (var sc = streamGeometry.Open())
            {
                // The figure is filled but not closed. The fill closes back to the start on its
                // own, so the bottom edge along the baseline gets no stroke, while the two
                // vertical edges are stroked.
                sc.BeginFigure(offsetStart, true, false);
                Point[] arr = new Point[samples.Count];
                // Copies the slice into a zero-based array: with Start 3 and End 10, arr[0..6]
                // gets List[3..9]. These samples are already in pixels, unlike the baseline
                // points.
                for (int i = samples.Start; i < samples.End; i++)
                {
                    TimeSample<Point> sample = samples.List[i];
                    arr[i - samples.Start] = sample.Data;
                }

                sc.PolyLineTo(arr, true, true);
                sc.LineTo(offsetEnd, true,
                    true);
            }

            streamGeometry.Freeze();
            return streamGeometry;
        }

        public static Point GraphPointToPixels(TimeSample<double> sample, TimeInterval timeInterval,
            GraphScaleParameters graphScale, Size renderSize)
        {
            var x = TimeToPixelsX(sample.Time, timeInterval, renderSize);
            var y = ValueToPixelsY(sample.Data, graphScale, renderSize);
            return new Point(x, y);
        }

        private LinearGradientBrush UpdateStretchedGradient(LinearGradientBrush stretchedBrush,
            GraphScaleParameters graphScale, Size renderSize)
        {
            if (stretchedBrush == null)
            {
                return null;
            }
            // The brush is cloned so the shared source brush stays unchanged, and the copy is
            // frozen before it is returned.
            var stretchedBrushClone = stretchedBrush.Clone();
            // The gradient axis runs vertically from the pixel row of YAxisZero plus
            // MaxYAxisRangeForColorGradient to the row of YAxisZero, so it follows the current
            // scale and render height.
            var color0Value = graphScale.MaxYAxisRangeForColorGradient + graphScale.YAxisZero;
            var color7Value = graphScale.YAxisZero;

            stretchedBrushClone.StartPoint = new Point(0, ValueToPixelsY(color0Value, graphScale, renderSize));
            stretchedBrushClone.EndPoint = new Point(0, ValueToPixelsY(color7Value, graphScale, renderSize));

            stretchedBrushClone.Freeze();
            return stretchedBrushClone;
        }

    }
}
