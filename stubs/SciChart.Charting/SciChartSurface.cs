// Stand-in for SciChart: the chart surface as a plain WPF control holding its axes, series and render surface; it draws no chart.
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using SciChart.Charting.Visuals.Annotations;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Drawing.Common;
using SciChart.Drawing.HighSpeedRasterizer;

namespace SciChart.Charting.Visuals
{
    /// <summary>An element that mouse points can be expressed relative to.</summary>
    public interface IHitTestable
    {
    }

    /// <summary>Returned by SuspendUpdates; disposing it resumes drawing.</summary>
    public interface IUpdateSuspender : IDisposable
    {
    }

    public interface ISciChartSurface
    {
        AxisCollection XAxes { get; }

        AxisCollection YAxes { get; }

        ObservableCollection<IRenderableSeries> RenderableSeries { get; }

        IHitTestable ModifierSurface { get; }

        IUpdateSuspender SuspendUpdates();

        IAnnotationCanvas GetAnnotationCanvas(AnnotationCanvas canvas);
    }

    /// <summary>Canvas the modifiers work on.</summary>
    public class ChartModifierSurface : Canvas, IHitTestable
    {
    }

    /// <summary>Canvas annotations are placed on.</summary>
    public class AnnotationSurface : Canvas, IAnnotationCanvas
    {
    }

    public class SciChartSurface : Control, ISciChartSurface
    {
        public static readonly DependencyProperty RenderSurfaceProperty = DependencyProperty.Register(
            nameof(RenderSurface), typeof(RenderSurfaceBase), typeof(SciChartSurface), new FrameworkPropertyMetadata(null));

        public static readonly DependencyProperty RenderableSeriesProperty = DependencyProperty.Register(
            nameof(RenderableSeries), typeof(ObservableCollection<IRenderableSeries>), typeof(SciChartSurface),
            new FrameworkPropertyMetadata(null, (d, e) => ((SciChartSurface)d).OnRenderableSeriesChanged(e)));

        public static readonly DependencyProperty XAxesProperty = DependencyProperty.Register(
            nameof(XAxes), typeof(AxisCollection), typeof(SciChartSurface), new FrameworkPropertyMetadata(null));

        public static readonly DependencyProperty YAxesProperty = DependencyProperty.Register(
            nameof(YAxes), typeof(AxisCollection), typeof(SciChartSurface), new FrameworkPropertyMetadata(null));

        private readonly ChartModifierSurface _modifierSurface = new ChartModifierSurface();
        private readonly AnnotationSurface _annotationOverlaySurface = new AnnotationSurface();
        private readonly AnnotationSurface _annotationUnderlaySurface = new AnnotationSurface();
        private int _suspendCount;
        private bool _redrawPending;

        public SciChartSurface()
        {
            SetCurrentValue(RenderSurfaceProperty, new HighSpeedRenderSurface());
            SetCurrentValue(RenderableSeriesProperty, new ObservableCollection<IRenderableSeries>());
            SetCurrentValue(XAxesProperty, new AxisCollection());
            SetCurrentValue(YAxesProperty, new AxisCollection());
        }

        /// <summary>Raised after each render of the surface.</summary>
        public event EventHandler Rendered;

        /// <summary>
        /// The stand-in has no licensing: the key is neither checked nor stored and unlocks nothing.
        /// </summary>
        public static void SetRuntimeLicenseKey(string key)
        {
        }

        public RenderSurfaceBase RenderSurface
        {
            get => (RenderSurfaceBase)GetValue(RenderSurfaceProperty);
            set => SetValue(RenderSurfaceProperty, value);
        }

        public ObservableCollection<IRenderableSeries> RenderableSeries
        {
            get => (ObservableCollection<IRenderableSeries>)GetValue(RenderableSeriesProperty);
            set => SetValue(RenderableSeriesProperty, value);
        }

        public AxisCollection XAxes
        {
            get => (AxisCollection)GetValue(XAxesProperty);
            set => SetValue(XAxesProperty, value);
        }

        public AxisCollection YAxes
        {
            get => (AxisCollection)GetValue(YAxesProperty);
            set => SetValue(YAxesProperty, value);
        }

        public IHitTestable ModifierSurface => _modifierSurface;

        public bool IsSuspended => _suspendCount > 0;

        public IAnnotationCanvas GetAnnotationCanvas(AnnotationCanvas canvas) =>
            canvas == AnnotationCanvas.BelowChart ? _annotationUnderlaySurface : _annotationOverlaySurface;

        /// <summary>Holds back redraws until the returned object is disposed; nested calls are counted.</summary>
        public IUpdateSuspender SuspendUpdates()
        {
            _suspendCount++;
            return new UpdateSuspender(this);
        }

        /// <summary>Asks for a redraw, or remembers it while updates are suspended.</summary>
        public void InvalidateElement()
        {
            if (IsSuspended)
            {
                _redrawPending = true;
                return;
            }

            InvalidateVisual();
        }

        /// <summary>
        /// This stub renders no chart content: it draws only what the base control draws and then
        /// raises Rendered. SciChart draws axes, gridlines and series onto its render surface.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            Rendered?.Invoke(this, EventArgs.Empty);
        }

        private void ResumeUpdates()
        {
            if (_suspendCount == 0)
            {
                return;
            }

            _suspendCount--;
            if (_suspendCount == 0 && _redrawPending)
            {
                _redrawPending = false;
                InvalidateVisual();
            }
        }

        private void OnRenderableSeriesChanged(DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue is ObservableCollection<IRenderableSeries> oldSeries)
            {
                oldSeries.CollectionChanged -= RenderableSeries_CollectionChanged;
                foreach (var series in oldSeries)
                {
                    Detach(series);
                }
            }

            if (e.NewValue is ObservableCollection<IRenderableSeries> newSeries)
            {
                newSeries.CollectionChanged += RenderableSeries_CollectionChanged;
                foreach (var series in newSeries)
                {
                    Attach(series);
                }
            }

            InvalidateElement();
        }

        private void RenderableSeries_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (IRenderableSeries series in e.OldItems)
                {
                    Detach(series);
                }
            }

            if (e.NewItems != null)
            {
                foreach (IRenderableSeries series in e.NewItems)
                {
                    Attach(series);
                }
            }

            InvalidateElement();
        }

        private void Attach(IRenderableSeries series)
        {
            if (series != null)
            {
                series.ParentSurface = this;
            }
        }

        private void Detach(IRenderableSeries series)
        {
            if (series != null && series.ParentSurface == this)
            {
                series.ParentSurface = null;
            }
        }

        private sealed class UpdateSuspender : IUpdateSuspender
        {
            private SciChartSurface _surface;

            public UpdateSuspender(SciChartSurface surface)
            {
                _surface = surface;
            }

            public void Dispose()
            {
                _surface?.ResumeUpdates();
                _surface = null;
            }
        }
    }
}
