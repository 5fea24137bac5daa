/*
 * Replaces the default viewport handling for a custom chart surface. Axes whose auto-range is on
 * are fitted to their range limit, and other axes keep their current range. ZoomToLimit lets code
 * on any thread zoom the attached surface to its limits.
 */
using System;
using MotionCatalyst.SciChart.Surfaces;
using SciChart.Charting.ViewportManagers;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.Axes;
using SciChart.Data.Model;
using static SciChart.Charting.Visuals.Axes.AxisBase;

namespace TelnoRen.ViewModel.Analysis.DataBoxVMs.SciChart;

internal sealed class CustomViewPortManager : DefaultViewportManager
{
    private SciChartSurfaceCustom _surface;

    public override void AttachSciChartSurface(ISciChartSurface scs)
    {
        // This cast throws if the surface is any other type, so this manager works only with the
        // custom surface.
        _surface = (SciChartSurfaceCustom)scs;
        base.AttachSciChartSurface(scs);
    }

    public override IRange CalculateAutoRange(IAxis axis)
    {
        if (axis.AutoRange == AutoRange.Always || axis.AutoRange == AutoRange.Once)
        {
            // Auto-ranging fits the whole limit instead of the data extent.
            return axis.VisibleRangeLimit;
        }

        // Manual ranges are left as they are, so user zoom survives redraws.
        return axis.VisibleRange;
    }

    public override void DetachSciChartSurface()
    {
        _surface = null;
        base.DetachSciChartSurface();
    }

    public void ZoomToLimit()
    {
        // The field is copied into a local, so a detach that runs concurrently cannot null the
        // surface midway through this method.
        var surface = _surface;
        if (surface is null)
        {
            return;
        }

        if (surface.CheckAccess())
        {
            surface.ZoomLimit();
        }
        else
        {
            // The zoom is queued at idle priority on the surface's UI thread.
            surface.Dispatcher.BeginInvoke(
                System.Windows.Threading.DispatcherPriority.ApplicationIdle,
                new Action(() =>
                {
                    // The surface may have been detached or replaced before the queued call runs;
                    // in that case the zoom is skipped.
                    if (ReferenceEquals(_surface, surface))
                    {
                        surface.ZoomLimit();
                    }
                }));
        }
    }
}
