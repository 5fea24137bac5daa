/*
 * Exposes a SciChart graph's bindable state: read-only collections of annotations, series and Y
 * axes, the visible X range and its limit as TimeSpanRange values, a Position value, gridline and
 * auto-range settings, and the viewport manager.
 */
using System.Collections.ObjectModel;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.ViewportManagers;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Data.Model;

namespace TelnoRen.ViewModel.Interfaces;

public interface ISciChartGraphVM : IDisposable
{
    public ReadOnlyObservableCollection<IAnnotationViewModel> Annotations { get; }

    public ReadOnlyObservableCollection<IRenderableSeriesViewModel> ChartSeries { get; }

    public ReadOnlyObservableCollection<IAxisViewModel> YAxes { get; }
    TimeSpanRange VisibleRangeX { get; set; }
    TimeSpanRange VisibleRangeLimitX { get; set; }
    public double Position { get; }
    public bool IsGridLineVisible { get; set; }
    public AutoRange AutoRangeX { get; set; }
    public IViewportManager ViewportManager { get; }

    bool IsBusy { get; }
}
