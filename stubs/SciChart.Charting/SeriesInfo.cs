// Stand-in for SciChart: what a tooltip or rollover shows of one series at the hit point.
using System;

namespace SciChart.Charting.Visuals.RenderableSeries
{
    /// <summary>Hit-test result of an X/Y series: the series, the Y value and the index of the point in its data series.</summary>
    public class XySeriesInfo
    {
        public XySeriesInfo(IRenderableSeries renderableSeries)
        {
            RenderableSeries = renderableSeries;
        }

        public IRenderableSeries RenderableSeries { get; }

        public IComparable YValue { get; set; }

        public int DataSeriesIndex { get; set; }
    }
}
