/*
 * Holds the observable state for two parallel y-axes, one for percentage values and one for
 * absolute values. Each axis has its own auto-range mode, visibility, label provider, tick
 * provider, range limit and visible range. The generated properties raise change notifications, so
 * bound axes update whenever a value is assigned.
 */
using MotionCatalyst.SciChart.Surfaces;
using ReactiveUI.SourceGenerators;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.Axes.LabelProviders;
using SciChart.Charting.Numerics.TickProviders;
using SciChart.Data.Model;
using static SciChart.Charting.Visuals.Axes.AxisBase;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Analysis.DataBoxVMs.SciChart;

public partial class SciChartYAxisVM : ReactiveUI.ReactiveObject, ISciChartYAxisVM
{
    /// <summary>
    /// Shared zero-line value, defaulting to 0.
    /// </summary>
    [Reactive] public partial double Zero { get; set; } = 0;

    [Reactive] public partial AutoRange PercentageAutoRange { get; set; }
    /// <summary>
    /// Both plots start visible.
    /// </summary>
    [Reactive] public partial bool IsPercentagePlotVisible { get; set; } = true;
    [Reactive] public partial ILabelProvider PercentageLabelProvider { get; set; }
    [Reactive] public partial ITickProvider PercentageTickProvider { get; set; }
    [Reactive] public partial DoubleRange PercentageVisibleRangeLimit { get; set; }
    [Reactive] public partial DoubleRange PercentageVisibleRange { get; set; }

    [Reactive] public partial AutoRange AbsoluteAutoRange { get; set; }
    [Reactive] public partial bool IsAbsolutePlotVisible { get; set; } = true;
    [Reactive] public partial ILabelProvider AbsoluteLabelProvider { get; set; }
    [Reactive] public partial ITickProvider AbsoluteTickProvider { get; set; }
    [Reactive] public partial DoubleRange AbsoluteVisibleRangeLimit { get; set; }
    [Reactive] public partial DoubleRange AbsoluteVisibleRange { get; set; }
}
