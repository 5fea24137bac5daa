/*
 * Draws a line series only up to the point nearest the surface's current Position, and marks that
 * point with a vertical line from the zero line and a circle. The series reads Position from its
 * parent SciChartSurfaceCustom; its own Position property serves to trigger a redraw when the
 * surface pushes a new value. Drawing reuses the base line renderer by handing it a wrapped point
 * series whose count is cut at the chosen index. It then draws the marker with pens and a brush
 * that are kept across frames.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using MelraLin.Utils.Extensions;
using MelraLin.WpfFramework.Helpers;
using MotionCatalyst.SciChart.Surfaces;
using SciChart.Charting.Numerics.CoordinateCalculators;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Charting.Visuals.RenderableSeries.DrawingProviders;
using SciChart.Data.Model;
using SciChart.Drawing.Common;

namespace MotionCatalyst.SciChart.RenderableSeries;

public sealed class FastLineWithRangeRenderableSeries : FastLineRenderableSeriesForMvvm
{
    // ############################################################################################
    public static readonly DependencyProperty PositionProperty = For<FastLineWithRangeRenderableSeries>.Register(v => v.Position, default(double),
        FrameworkPropertyMetadataOptions.None, (o, e) => { o.OnInvalidateParentSurface(); }, null, null);

    // ############################################################################################
    private readonly System.Windows.Media.Color _graphPointFillColor = (System.Windows.Media.Color)ColorConverter.ConvertFromString("#FF2F2F2F");
    /// <summary>
    /// Line provider of this series; its stroke, anti-aliasing, thickness and opacity are reused
    /// for the marker pens.
    /// </summary>
    private readonly LineSeriesDrawingProvider _lineDrawingProvider;
    private IBrush2D? _ellipseFillBrush;
    private IPen2D? _ellipseStrokePen;
    private IPen2D? _graphLineStrokePen;
    /// <summary>
    /// Created on the first cut draw, then updated in place on later frames.
    /// </summary>
    private PointSeriesWithRange _pointSeriesWithRange;

    // ############################################################################################
    public FastLineWithRangeRenderableSeries()
    {
        // First throws if the series has no line drawing provider.
        _lineDrawingProvider = DrawingProviders.OfType<LineSeriesDrawingProvider>().First();
    }

    // ############################################################################################
    public double Position
    {
        get { return (double)GetValue(PositionProperty); }
        set { SetValue(PositionProperty, value); }
    }

    // ############################################################################################
    protected override void InternalDraw(IRenderContext2D renderContext, IRenderPassData renderPassData)
    {
        // Without a SciChartSurfaceCustom parent there is no Position to cut at, so nothing is
        // drawn.
        if (GetParentSurface() is not SciChartSurfaceCustom chartSurface)
        {
            return;
        }

        double xValue = chartSurface.Position;

        int maxIndex = renderPassData.PointSeries.XValues.Count - 1;

        // Index of the first X at or after Position; -1 is handled below as no match.
        int startIndexOfPoints = EnumerableExtensions.FirstIndexBy(renderPassData.PointSeries.XValues, v => v >= xValue);

        // Keeps the found point or the one after it, whichever X is closer to Position. For
        // example, with X values 0, 1, 2, 3 and Position 1.4, the first index is 2; the distances
        // are 0.6 to X 2 and 1.6 to X 3, so index 2 stays.
        if (startIndexOfPoints > 0)
        {
            double nextValue = startIndexOfPoints < maxIndex ? renderPassData.PointSeries.XValues[startIndexOfPoints + 1] : maxIndex;
            double currentValue = renderPassData.PointSeries.XValues[startIndexOfPoints];

            double nextDistance = Math.Abs(nextValue - xValue);
            double currentDistance = Math.Abs(currentValue - xValue);
            startIndexOfPoints = currentDistance < nextDistance ? startIndexOfPoints : startIndexOfPoints + 1;
        }

        // If the cut lands at or past the end of the drawn range, or no X reaches Position, the
        // whole line is drawn with no marker.
        if (startIndexOfPoints >= renderPassData.PointRange.Max || startIndexOfPoints == -1)
        {
            base.InternalDraw(renderContext, renderPassData);

            return;
        }

        // A Position before the first X draws nothing at all.
        if (startIndexOfPoints == 0 && xValue < renderPassData.PointSeries.XValues[0])
        {
            return;
        }

        if (_pointSeriesWithRange == null)
        {
            _pointSeriesWithRange = new PointSeriesWithRange(renderPassData.PointSeries, startIndexOfPoints + 1);
        }
        else
        {
            _pointSeriesWithRange.Update(renderPassData.PointSeries, startIndexOfPoints + 1);
        }

        // The range ends at the cut index plus one and the wrapped series reports the same count,
        // so the base draw stops at the chosen point; all other pass data is passed through.
        var renderPassDataWithRange = new RenderPassData(
            new IndexRange(renderPassData.PointRange.Min, startIndexOfPoints + 1),
            renderPassData.XCoordinateCalculator,
            renderPassData.YCoordinateCalculator,
            _pointSeriesWithRange,
            renderPassData.ResamplingHash,
            renderPassData.TransformationStrategy,
            renderPassData.SupportsNativeCoordinateCalculators);

        base.InternalDraw(renderContext, renderPassDataWithRange);

        // ################### Draw ellipse at the end of lines ######################################
        double xData = renderPassData.PointSeries.XValues[startIndexOfPoints];
        double yData = renderPassData.PointSeries.YValues[startIndexOfPoints];

        // Data values become pixel coordinates; the vertical line runs from the ZeroLineY level up
        // or down to the point.
        double xCoord = renderPassData.XCoordinateCalculator.GetCoordinate(xData);
        double yCoord = renderPassData.YCoordinateCalculator.GetCoordinate(yData);
        double y0Coord = renderPassData.YCoordinateCalculator.GetCoordinate(ZeroLineY);

        Point dataPoint = new(xCoord, yCoord);
        Point end = new(xCoord, y0Coord);

        // The pens and the brush are created on the first marker draw and reused on later frames
        // with the settings read at that time.
        _graphLineStrokePen ??= renderContext.CreatePen(
            _lineDrawingProvider.RenderableSeries.Stroke,
            _lineDrawingProvider.RenderableSeries.AntiAliasing,
            (float)_lineDrawingProvider.RenderableSeries.StrokeThickness,
            _lineDrawingProvider.RenderableSeries.Opacity,
            null,
            PenLineCap.Flat);

        // The vertical line is drawn before the circle, so the circle covers its end at the point.
        renderContext.DrawLine(_graphLineStrokePen, end, dataPoint);

        _ellipseStrokePen ??= renderContext.CreatePen(
            _lineDrawingProvider.RenderableSeries.Stroke,
            true,
            1f,
            _lineDrawingProvider.RenderableSeries.Opacity,
            null,
            PenLineCap.Round);

        _ellipseFillBrush ??= renderContext.CreateBrush(
            _graphPointFillColor,
            1,
            null);

        // A 12 by 12 circle centered on the point, outlined by a 1-pixel round-cap pen in the
        // line's color and filled with a fixed color.
        renderContext.DrawEllipse(_ellipseStrokePen, _ellipseFillBrush, dataPoint, 12d, 12d);

        return;
    }

    // ############################################################################################
    public sealed class PointSeriesWithRange : IPointSeries
    {
        /// <summary>
        /// Read-only IPointSeries view that shares the wrapped series' X, Y and index arrays but
        /// reports Count as the cut length; every setter, Clear and Concat throw
        /// NotSupportedException.
        /// </summary>
        private int _lastIndex;
        private IPointSeries _pointSeries;

        // ############################################################################################
        public PointSeriesWithRange(IPointSeries pointSeries, int lastIndex)
        {
            Update(pointSeries, lastIndex);
        }

        // ############################################################################################
        public int Capacity
        {
            get => _pointSeries.Capacity;
            set => throw new NotSupportedException();
        }

        // ############################################################################################
        public int Count
        {
            // Count limits how many points consumers read; the arrays themselves still hold the
            // full series.
            get => _lastIndex;
            set => throw new NotSupportedException();
        }

        // ############################################################################################
        public Values<int> Indexes { get; private set; }

        public Type OriginalXType
        {
            get => _pointSeries.OriginalXType;
            set => throw new NotSupportedException();
        }

        public Type OriginalYType
        {
            get => _pointSeries.OriginalYType;
            set => throw new NotSupportedException();
        }

        public DoubleRange XRange
        {
            get => _pointSeries.XRange;
            set => throw new NotSupportedException();
        }

        public Values<double> XValues { get; private set; }

        public Values<double> YValues { get; private set; }

        // ############################################################################################
        public void ApplyYCalc(ICoordinateCalculator<double> yCalc)
        {
            _pointSeries.ApplyYCalc(yCalc);
        }

        // ############################################################################################
        public void Clear(bool releaseMemory = false)
        {
            throw new NotSupportedException();
        }

        // ############################################################################################
        public void Concat(IPointSeries other, bool fifoMode, double minX)
        {
            throw new NotSupportedException();
        }

        // ############################################################################################
        public DoubleRange GetXRange()
        {
            // The X and Y ranges come from the whole wrapped series, not just the first Count
            // points.
            return _pointSeries.GetXRange();
        }

        // ############################################################################################
        public DoubleRange GetYRange()
        {
            return _pointSeries.GetYRange();
        }

        // ############################################################################################
        public void Update(IPointSeries pointSeries, int lastIndex)
        {
            // Rebinds to this frame's point series and refreshes the array references so they
            // match it.
            _pointSeries = pointSeries;
            _lastIndex = lastIndex;

            XValues = pointSeries.XValues;
            YValues = pointSeries.YValues;
            Indexes = pointSeries.Indexes;
        }
    }
}
