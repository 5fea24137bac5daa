/*
 * XY data series that carries its graph parameters and takes its series name from the chart title;
 * graphParams must be non-null, or the constructor throws.
 */
using System;
using SciChart.Charting.Model.DataSeries;

using TelnoRen.Model.Interfaces.Analysis;

namespace MotionCatalyst.SciChart.DataSeries;

public sealed class CustomXyDataSeries<TX, TY> : XyDataSeries<TX, TY> where TX : IComparable where TY : IComparable
{
    public GraphParams GraphParams { get; set; }

    public CustomXyDataSeries(TX[] xValues, TY[] yValues, GraphParams graphParams) : base(xValues, yValues)
    {
        SeriesName = graphParams.Chart.Title;
        GraphParams = graphParams;
    }
}
