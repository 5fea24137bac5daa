/*
 * Exposes a SciChart graph as read-only MVVM collections of series, annotations and Y axes. The X
 * axis range is given as TimeSpanRange values, so X is time.
 */
using System;
using System.Collections.ObjectModel;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.ViewportManagers;
using SciChart.Charting.Visuals.Axes;
using SciChart.Data.Model;

namespace TelnoRen.ViewModel.Interfaces
{
    public interface ISciChartGraphVM : IDisposable
    {
        ReadOnlyObservableCollection<IAnnotationViewModel> Annotations { get; }

        ReadOnlyObservableCollection<IRenderableSeriesViewModel> ChartSeries { get; }

        ReadOnlyObservableCollection<IAxisViewModel> YAxes { get; }

        /// <summary>
        /// The shown X window; VisibleRangeLimitX bounds how far it can go.
        /// </summary>
        TimeSpanRange VisibleRangeX { get; set; }

        TimeSpanRange VisibleRangeLimitX { get; set; }

        double Position { get; }

        bool IsGridLineVisible { get; set; }

        AutoRange AutoRangeX { get; set; }

        IViewportManager ViewportManager { get; }
        /// <summary>
        /// Read-only busy flag for the graph.
        /// </summary>
        bool IsBusy { get; }
    }
}
