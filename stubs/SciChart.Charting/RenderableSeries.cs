// Stand-in for SciChart: renderable series as plain WPF elements; a line series draws its points through a render context.
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using SciChart.Charting.Numerics.CoordinateCalculators;
using SciChart.Charting.Visuals.RenderableSeries.DrawingProviders;
using SciChart.Data.Model;
using SciChart.Drawing.Common;

namespace SciChart.Charting.Visuals.RenderableSeries
{
    public interface IRenderableSeries
    {
        ISciChartSurface ParentSurface { get; set; }

        double Opacity { get; set; }

        bool IsSelected { get; set; }

        /// <summary>The data the series draws.</summary>
        object DataSeries { get; set; }
    }

    /// <summary>How points are transformed before drawing; the stand-in draws them as they are.</summary>
    public interface ITransformationStrategy
    {
    }

    /// <summary>What one draw of a series works on: the points, the index range and the calculators.</summary>
    public interface IRenderPassData
    {
        IndexRange PointRange { get; }

        ICoordinateCalculator<double> XCoordinateCalculator { get; }

        ICoordinateCalculator<double> YCoordinateCalculator { get; }

        IPointSeries PointSeries { get; }

        int ResamplingHash { get; }

        ITransformationStrategy TransformationStrategy { get; }

        bool SupportsNativeCoordinateCalculators { get; }
    }

    public class RenderPassData : IRenderPassData
    {
        public RenderPassData(IndexRange pointRange, ICoordinateCalculator<double> xCoordinateCalculator, ICoordinateCalculator<double> yCoordinateCalculator,
            IPointSeries pointSeries, int resamplingHash, ITransformationStrategy transformationStrategy, bool supportsNativeCoordinateCalculators)
        {
            PointRange = pointRange;
            XCoordinateCalculator = xCoordinateCalculator;
            YCoordinateCalculator = yCoordinateCalculator;
            PointSeries = pointSeries;
            ResamplingHash = resamplingHash;
            TransformationStrategy = transformationStrategy;
            SupportsNativeCoordinateCalculators = supportsNativeCoordinateCalculators;
        }

        public IndexRange PointRange { get; }

        public ICoordinateCalculator<double> XCoordinateCalculator { get; }

        public ICoordinateCalculator<double> YCoordinateCalculator { get; }

        public IPointSeries PointSeries { get; }

        public int ResamplingHash { get; }

        public ITransformationStrategy TransformationStrategy { get; }

        public bool SupportsNativeCoordinateCalculators { get; }
    }

    public abstract class BaseRenderableSeries : FrameworkElement, IRenderableSeries
    {
        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register(
            nameof(IsSelected), typeof(bool), typeof(BaseRenderableSeries), new FrameworkPropertyMetadata(false, OnVisualPropertyChanged));

        public static readonly DependencyProperty StrokeProperty = DependencyProperty.Register(
            nameof(Stroke), typeof(Color), typeof(BaseRenderableSeries), new FrameworkPropertyMetadata(Colors.Black, OnVisualPropertyChanged));

        public static readonly DependencyProperty StrokeThicknessProperty = DependencyProperty.Register(
            nameof(StrokeThickness), typeof(int), typeof(BaseRenderableSeries), new FrameworkPropertyMetadata(1, OnVisualPropertyChanged));

        public static readonly DependencyProperty AntiAliasingProperty = DependencyProperty.Register(
            nameof(AntiAliasing), typeof(bool), typeof(BaseRenderableSeries), new FrameworkPropertyMetadata(true, OnVisualPropertyChanged));

        public static readonly DependencyProperty ZeroLineYProperty = DependencyProperty.Register(
            nameof(ZeroLineY), typeof(double), typeof(BaseRenderableSeries), new FrameworkPropertyMetadata(0d, OnVisualPropertyChanged));

        private readonly List<ISeriesDrawingProvider> _drawingProviders = new List<ISeriesDrawingProvider>();

        public ISciChartSurface ParentSurface { get; set; }

        /// <summary>
        /// DataSeries is a plain object here, and none of this stub's drawing code reads it.
        /// SciChart types it as IDataSeries and draws the series from its values.
        /// </summary>
        public object DataSeries { get; set; }

        public bool IsSelected
        {
            get => (bool)GetValue(IsSelectedProperty);
            set => SetValue(IsSelectedProperty, value);
        }

        public Color Stroke
        {
            get => (Color)GetValue(StrokeProperty);
            set => SetValue(StrokeProperty, value);
        }

        public int StrokeThickness
        {
            get => (int)GetValue(StrokeThicknessProperty);
            set => SetValue(StrokeThicknessProperty, value);
        }

        public bool AntiAliasing
        {
            get => (bool)GetValue(AntiAliasingProperty);
            set => SetValue(AntiAliasingProperty, value);
        }

        /// <summary>Y value of the series' zero line.</summary>
        public double ZeroLineY
        {
            get => (double)GetValue(ZeroLineYProperty);
            set => SetValue(ZeroLineYProperty, value);
        }

        public IEnumerable<ISeriesDrawingProvider> DrawingProviders => _drawingProviders;

        protected void AddDrawingProvider(ISeriesDrawingProvider provider) => _drawingProviders.Add(provider);

        public ISciChartSurface GetParentSurface() => ParentSurface;

        /// <summary>Asks the parent surface for a redraw.</summary>
        protected void OnInvalidateParentSurface()
        {
            (ParentSurface as SciChartSurface)?.InvalidateElement();
        }

        /// <summary>Draws the series for one render pass.</summary>
        protected virtual void InternalDraw(IRenderContext2D renderContext, IRenderPassData renderPassData)
        {
            foreach (var provider in _drawingProviders)
            {
                provider.OnDraw(renderContext, renderPassData);
            }
        }

        private static void OnVisualPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((BaseRenderableSeries)d).OnInvalidateParentSurface();
        }
    }

    public class FastLineRenderableSeries : BaseRenderableSeries
    {
        public FastLineRenderableSeries()
        {
            AddDrawingProvider(new LineSeriesDrawingProvider(this));
        }
    }

    /// <summary>Line series made from a series view model.</summary>
    public class FastLineRenderableSeriesForMvvm : FastLineRenderableSeries
    {
    }
}

namespace SciChart.Charting.Visuals.RenderableSeries.DrawingProviders
{
    public interface ISeriesDrawingProvider
    {
        BaseRenderableSeries RenderableSeries { get; }

        void OnDraw(IRenderContext2D renderContext, IRenderPassData renderPassData);
    }

    /// <summary>Draws straight lines between consecutive points of the pass's index range.</summary>
    public class LineSeriesDrawingProvider : ISeriesDrawingProvider
    {
        public LineSeriesDrawingProvider(BaseRenderableSeries renderableSeries)
        {
            RenderableSeries = renderableSeries;
        }

        public BaseRenderableSeries RenderableSeries { get; }

        public void OnDraw(IRenderContext2D renderContext, IRenderPassData renderPassData)
        {
            IPointSeries points = renderPassData.PointSeries;
            int last = System.Math.Min(renderPassData.PointRange.Max, points.Count - 1);
            if (last - renderPassData.PointRange.Min < 1)
            {
                return;
            }

            IPen2D pen = renderContext.CreatePen(RenderableSeries.Stroke, RenderableSeries.AntiAliasing, RenderableSeries.StrokeThickness, RenderableSeries.Opacity);
            Point previous = ToPoint(renderPassData, renderPassData.PointRange.Min);
            // Each consecutive pair of points is joined exactly as given. This stub neither
            // resamples the points nor leaves gaps at NaN values, while SciChart's line series
            // does both.
            for (int i = renderPassData.PointRange.Min + 1; i <= last; i++)
            {
                Point current = ToPoint(renderPassData, i);
                renderContext.DrawLine(pen, previous, current);
                previous = current;
            }
        }

        private static Point ToPoint(IRenderPassData renderPassData, int index) => new Point(
            renderPassData.XCoordinateCalculator.GetCoordinate(renderPassData.PointSeries.XValues[index]),
            renderPassData.YCoordinateCalculator.GetCoordinate(renderPassData.PointSeries.YValues[index]));
    }
}
