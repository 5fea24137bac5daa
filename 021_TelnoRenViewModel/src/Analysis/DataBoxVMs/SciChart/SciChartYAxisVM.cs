/*
 * Holds bindable settings for two Y axes on one chart, a percentage axis and an absolute axis.
 * Each axis has its own auto-range mode, visibility, label and tick providers, range limit and
 * visible range. The [Reactive] attribute from ReactiveUI.Fody makes each setter raise a
 * property-change notification, so a bound chart updates whenever any value is assigned.
 */
using ReactiveUI.Fody.Helpers;
using PropertyChanged;
using ReactiveUI;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.Axes.LabelProviders;
using SciChart.Charting.Numerics.TickProviders;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Analysis.DataBoxVMs.SciChart;

public class SciChartYAxisVM : ReactiveObject, ISciChartYAxisVM {
    /// <summary>
    /// Zero is a standalone bindable value that this class never reads or derives itself.
    /// </summary>
    [Reactive] public double Zero { get; set; }
    [Reactive] public AutoRange PercentageAutoRange { get; set; }
    [Reactive] public bool IsPercentagePlotVisible { get; set; }
    [Reactive] public ILabelProvider PercentageLabelProvider { get; set; }
    [Reactive] public ITickProvider PercentageTickProvider { get; set; }
    [Reactive] public global::SciChart.Data.Model.DoubleRange PercentageVisibleRangeLimit { get; set; }
    [Reactive] public global::SciChart.Data.Model.DoubleRange PercentageVisibleRange { get; set; }

    /// <summary>
    /// The absolute axis settings mirror the percentage ones one for one, so changes to one group
    /// usually need a matching change to the other.
    /// </summary>
    [Reactive] public AutoRange AbsoluteAutoRange { get; set; }
    [Reactive] public bool IsAbsolutePlotVisible { get; set; }
    [Reactive] public ILabelProvider AbsoluteLabelProvider { get; set; }
    [Reactive] public ITickProvider AbsoluteTickProvider { get; set; }
    [Reactive] public global::SciChart.Data.Model.DoubleRange AbsoluteVisibleRangeLimit { get; set; }
    [Reactive] public global::SciChart.Data.Model.DoubleRange AbsoluteVisibleRange { get; set; }

    /// <summary>
    /// Both plots start visible. Every other property keeps its type default (null providers and
    /// ranges, 0 for Zero) until a caller assigns it.
    /// </summary>
    public SciChartYAxisVM()
    {
        IsPercentagePlotVisible = true;
        IsAbsolutePlotVisible = true;
    }
}
