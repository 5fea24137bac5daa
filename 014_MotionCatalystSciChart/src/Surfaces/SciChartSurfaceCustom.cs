/*
 * Chart surface that picks a render surface when constructed, forwards its Position to a cut line
 * series, and can animate its axes back to their range limits. Setting Position on the surface
 * pushes the value to the first FastLineWithRangeRenderableSeries. That series' own property
 * change triggers the redraw, and the series reads Position back from this surface when drawing.
 */
using System;
using System.Linq;
using System.Windows;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Types.Extensions;
using MelraLin.WpfFramework.Helpers;
using MotionCatalyst.Logging;
using MotionCatalyst.SciChart.RenderableSeries;
using SciChart.Charting;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Drawing.HighSpeedRasterizer;
using SciChart.Drawing.VisualXcceleratorRasterizer;

namespace MotionCatalyst.SciChart.Surfaces;

public sealed class SciChartSurfaceCustom : SciChartSurface
{
    // ############################################################################################
    public static readonly DependencyProperty PositionProperty = For<SciChartSurfaceCustom>.Register(v => v.Position, default(double),
        (o, e) => { PositionPropertyChanged(o, e.NewValue); });

    // ############################################################################################
    public SciChartSurfaceCustom()
    {
        SetUpRenderSurface(this);
    }

    // ############################################################################################
    public double Position
    {
        get { return (double)GetValue(PositionProperty); }
        set { SetValue(PositionProperty, value); }
    }

    // ############################################################################################
    private static void PositionPropertyChanged(SciChartSurfaceCustom chartSurface, double newPosition)
    {
        // Only the first matching series receives the value; if there is no series collection or
        // no such series, nothing changes.
        var customSeries = chartSurface.RenderableSeries?.OfType<FastLineWithRangeRenderableSeries>().FirstOrDefault();
        if (customSeries is not null)
        {
            customSeries.Position = newPosition;
        }
    }

    // ############################################################################################
    public void ZoomLimit()
    {
        // Runs the same axis reset as AnimateZoomLimits.
        AnimateZoomLimits(TimeSpan.Zero);
    }

    // ############################################################################################
    public void AnimateZoomLimits(TimeSpan duration)
    {
        foreach (IAxis? axis in XAxes.Concat(YAxes))
        {
            var rangeLimit = axis.VisibleRangeLimit;
            // Axes whose limit is null or undefined keep their visible range; the others animate
            // to the limit over 100 ms.
            if (rangeLimit != null && rangeLimit.IsDefined)
            {
                axis.AnimateVisibleRangeTo(rangeLimit, 100.ms());
            }
        }
    }

    // ############################################################################################
    private static void SetUpRenderSurface(SciChartSurface sciChartSurface)
    {
        // Without hardware acceleration support, or on a blacklisted GPU, the surface keeps the
        // render surface it was created with.
        if (VisualXcceleratorEngine.SupportsHardwareAcceleration && !VisualXcceleratorEngine.IsGpuBlacklisted)
        {
            try
            {
                if (sciChartSurface.RenderSurface is VisualXcceleratorRenderSurface vxRenderSurface)
                {
                    vxRenderSurface.UseAlternativeFillSource = false;
                }

                // Selects a VisualXccelerator render surface for this chart.
                sciChartSurface.SetCurrentValue(SciChartSurface.RenderSurfaceProperty, new VisualXcceleratorRenderSurface());
            }
            catch (Exception ex)
            {
                // If any step of the switch throws, the chart falls back to a
                // HighSpeedRenderSurface and logs a warning instead of failing construction.
                sciChartSurface.SetCurrentValue(SciChartSurface.RenderSurfaceProperty, new HighSpeedRenderSurface());

                Log.Present.Warn(ex, "The VisualXccelerator engine is not supported on this computer");
            }
        }
    }
}
