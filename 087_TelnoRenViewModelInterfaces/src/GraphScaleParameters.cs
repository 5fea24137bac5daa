using MelraLin.Utils;

namespace TelnoRen.ViewModel.Interfaces;

/// <summary>
/// Plain immutable value pair; the default struct has a zero axis and a default ideal range.
/// </summary>
public readonly struct GraphScaleParameters(double yAxisZero, MinMaxValue<double> idealRange)
{
    public readonly double YAxisZero = yAxisZero;
    public readonly MinMaxValue<double> IdealRange = idealRange;

    /// <summary>
    /// With the value range of the graph and the range the colour gradient spans, as the graph
    /// renderers need them.
    /// </summary>
    public GraphScaleParameters(double minScale, double maxScale, double yAxisZero, double maxYAxisRangeForColorGradient, MinMaxValue<double> idealRange)
        : this(yAxisZero, idealRange)
    {
        MinScale = minScale;
        MaxScale = maxScale;
        MaxYAxisRangeForColorGradient = maxYAxisRangeForColorGradient;
    }

    public readonly double MinScale;
    public readonly double MaxScale;
    public readonly double MaxYAxisRangeForColorGradient;
}
