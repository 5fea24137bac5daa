/*
 * Holds the lower bound, upper bound, step size and default value of a numeric setting; the values
 * cannot be changed after construction.
 */
using MelraLin.Video.Halcon.Devices.USB3Vision;
using MelraLin.Video.Halcon.Settings;

namespace MelraLin.Video.Halcon.Devices;

public struct NumericRange<T>
{
    public NumericRange(T min, T max, T step, T @default)
    {
        Min = min;
        Max = max;
        Step = step;
        Default = @default;
    }

    public T Min { get; }
    public T Max { get; }
    public T Step { get; }
    public T Default { get; }
}
