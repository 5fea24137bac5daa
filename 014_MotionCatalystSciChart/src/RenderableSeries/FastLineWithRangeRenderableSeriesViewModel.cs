/*
 * View model for FastLineWithRangeRenderableSeries; its view type selects that series, and
 * Position is stored through SetValue under its property name.
 */
using System;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Visuals.RenderableSeries;

namespace MotionCatalyst.SciChart.RenderableSeries;

public sealed class FastLineWithRangeRenderableSeriesViewModel : BaseRenderableSeriesViewModel

{
    // ############################################################################################
    private double _position;

    // ############################################################################################
    public double Position
    {
        get { return _position; }
        set { SetValue(ref _position, value, nameof(Position)); }
    }

    public override Type ViewType => typeof(FastLineWithRangeRenderableSeries);
}
