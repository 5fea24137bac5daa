/*
 * A SciChart viewport manager that keeps a reference to the attached custom surface so it can ask
 * that surface to zoom to its limits. It also replaces auto-ranging: axes set to Always or Once
 * take their visible range limit, and every other axis keeps its current visible range.
 */
using MotionCatalyst.SciChart.Surfaces;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.ViewportManagers;
using SciChart.Charting.Visuals.Axes;
using SciChart.Data.Model;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Analysis.Bookmarks;
using TelnoRen.Utilities.Extensions;
using System.Windows;

namespace TelnoRen.ViewModel.Analysis.DataBoxVMs.SciChart;

internal sealed class CustomViewPortManager : DefaultViewportManager {
    private SciChartSurfaceCustom _surface;

    public override void AttachSciChartSurface(global::SciChart.Charting.Visuals.ISciChartSurface scs)
    {
        // This direct cast throws InvalidCastException if the surface is not a
        // SciChartSurfaceCustom.
        _surface = (SciChartSurfaceCustom)scs;
        base.AttachSciChartSurface(scs);
    }

    /// <summary>
    /// Axes set to Always or Once snap to their VisibleRangeLimit. Any other setting returns the
    /// current VisibleRange, so the axis stays where it is.
    /// </summary>
    public override IRange CalculateAutoRange(IAxis axis) {
        if (axis.AutoRange == AutoRange.Always || axis.AutoRange == AutoRange.Once)
        {
            return axis.VisibleRangeLimit;
        }
        return axis.VisibleRange;
    }

    public override void DetachSciChartSurface()
    {
        _surface = null;
        base.DetachSciChartSurface();
    }

    /// <summary>
    /// Does nothing while no surface is attached, because _surface is null before attach and after
    /// detach.
    /// </summary>
    public void ZoomToLimit() {
        _surface?.ZoomLimit();
    }
}
