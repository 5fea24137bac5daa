/*
 * Holds two parallel Y axis setups, percentage and absolute. Each has its own visible range, range
 * limit, visibility flag, label provider, auto-range mode and tick provider. Zero is shared by
 * both.
 */
using SciChart.Charting.Numerics.TickProviders;
using SciChart.Charting.Visuals.Axes.LabelProviders;
using SciChart.Data.Model;

namespace TelnoRen.ViewModel.Interfaces
{
    public interface ISciChartYAxisVM
    {
        double Zero { get; set; }

        /// <summary>
        /// The limit below bounds this range, as in SciChart's VisibleRangeLimit.
        /// </summary>
        DoubleRange PercentageVisibleRange { get; set; }

        DoubleRange PercentageVisibleRangeLimit { get; set; }

        bool IsPercentagePlotVisible { get; set; }

        ILabelProvider PercentageLabelProvider { get; set; }

        /// <summary>
        /// Written with its full namespace; it is the SciChart AutoRange type.
        /// </summary>
        SciChart.Charting.Visuals.Axes.AutoRange PercentageAutoRange { get; set; }

        ITickProvider PercentageTickProvider { get; set; }


        /// <summary>
        /// Mirrors the percentage members above, so a change to one set usually needs the same
        /// change here.
        /// </summary>
        DoubleRange AbsoluteVisibleRange { get; set; }

        DoubleRange AbsoluteVisibleRangeLimit { get; set; }

        bool IsAbsolutePlotVisible { get; set; }

        ILabelProvider AbsoluteLabelProvider { get; set; }

        SciChart.Charting.Visuals.Axes.AutoRange AbsoluteAutoRange { get; set; }

        ITickProvider AbsoluteTickProvider { get; set; }

    }
}
