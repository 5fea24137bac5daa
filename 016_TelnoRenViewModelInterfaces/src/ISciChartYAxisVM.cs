/*
 * Describes a Y axis carrying two parallel configurations, percentage and absolute, each with its
 * own visible range, range limit, visibility flag, label provider, auto-range mode and tick
 * provider.
 */
using SciChart.Charting.Numerics.TickProviders;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.Axes.LabelProviders;
using SciChart.Data.Model;

namespace TelnoRen.ViewModel.Interfaces;

public interface ISciChartYAxisVM
{
    /// <summary>
    /// Stands apart from both groups and is settable on its own.
    /// </summary>
    public double Zero { get; set; }
    /// <summary>
    /// Every property is settable, so one scale's range can change without touching the other
    /// scale.
    /// </summary>
    public DoubleRange PercentageVisibleRange { get; set; }

    public DoubleRange PercentageVisibleRangeLimit { get; set; }

    public bool IsPercentagePlotVisible { get; set; }

    public ILabelProvider PercentageLabelProvider { get; set; }

    public AutoRange PercentageAutoRange { get; set; }

    public ITickProvider PercentageTickProvider { get; set; }

    public DoubleRange AbsoluteVisibleRange { get; set; }

    public DoubleRange AbsoluteVisibleRangeLimit { get; set; }

    public bool IsAbsolutePlotVisible { get; set; }

    public ILabelProvider AbsoluteLabelProvider { get; set; }
    public AutoRange AbsoluteAutoRange { get; set; }
    public ITickProvider AbsoluteTickProvider { get; set; }
}
