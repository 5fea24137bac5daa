/*
 * Gives a numeric chart axis three major ticks: the visible minimum, a zero value fixed at
 * construction, and the visible maximum.
 */
using SciChart.Charting;
using SciChart.Charting.Numerics.TickProviders;
using SciChart.Charting.Visuals.Axes;
using System.Collections.Generic;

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
        // The bounds are cast straight to double, so the axis range must hold doubles.
        return new List<double>(3)
            {
                (double)axis.VisibleRange.Min,
                _yAxisZero,
                (double)axis.VisibleRange.Max
            };
    }
}
