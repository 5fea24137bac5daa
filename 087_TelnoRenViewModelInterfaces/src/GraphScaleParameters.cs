using MelraLin.Utils;

namespace TelnoRen.ViewModel.Interfaces;

/// <summary>
/// Plain immutable value pair; the default struct has a zero axis and a default ideal range.
/// </summary>
public readonly struct GraphScaleParameters(double yAxisZero, MinMaxValue<double> idealRange)
{
    public readonly double YAxisZero = yAxisZero;
    public readonly MinMaxValue<double> IdealRange = idealRange;
}
