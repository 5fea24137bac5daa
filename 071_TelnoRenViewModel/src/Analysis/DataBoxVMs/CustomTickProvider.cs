/*
 * Replaces the axis's computed major ticks with three values: the visible minimum, a value fixed
 * at construction, and the visible maximum.
 */
using System.Collections.Generic;
using SciChart.Charting.Numerics.TickProviders;
using SciChart.Charting.Visuals.Axes;

namespace TelnoRen.ViewModel.Analysis.DataBoxVMs;

public sealed class CustomTickProvider : NumericTickProvider
{
    private readonly double _yAxisZero;

    public CustomTickProvider(double yAxisZero)
    {
        _yAxisZero = yAxisZero;
    }

    public override IList<double> GetMajorTicks(IAxisParams axis)
    {
        // The fixed value is listed even when it lies outside the visible range.
        return new List<double> { (double) axis.VisibleRange.Min, _yAxisZero, (double) axis.VisibleRange.Max };
    }
}
