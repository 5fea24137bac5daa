/*
 * Holds y-axis settings for a chart with a percentage plot and an absolute plot. Each plot has its
 * own visible range, range limit, label provider, auto-range mode and tick provider. Every member
 * is a plain auto-property: reference-typed ones start null despite their null-forgiving
 * initialisers, Zero starts at 0, and both plots start visible.
 */
using SciChart.Charting.Numerics.TickProviders;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.Axes.LabelProviders;
using SciChart.Data.Model;

using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Design;

internal sealed class SciChartYAxisDesignVM : ISciChartYAxisVM
{
    public double Zero { get; set; }

    public DoubleRange PercentageVisibleRange { get; set; } = null!;

    public DoubleRange PercentageVisibleRangeLimit { get; set; } = null!;

    public ILabelProvider PercentageLabelProvider { get; set; } = null!;

    public AutoRange PercentageAutoRange { get; set; }

    public ITickProvider PercentageTickProvider { get; set; } = null!;

    public DoubleRange AbsoluteVisibleRange { get; set; } = null!;

    public DoubleRange AbsoluteVisibleRangeLimit { get; set; } = null!;

    public ILabelProvider AbsoluteLabelProvider { get; set; } = null!;

    public AutoRange AbsoluteAutoRange { get; set; }

    public ITickProvider AbsoluteTickProvider { get; set; } = null!;

    public bool IsPercentagePlotVisible { get; set; } = true;

    public bool IsAbsolutePlotVisible { get; set; } = true;
}
