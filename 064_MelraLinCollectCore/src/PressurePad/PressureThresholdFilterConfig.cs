/*
 * Threshold filter type plus a threshold value; None pairs the None type with a zero threshold.
 */
namespace MelraLin.Collect.Core.PressurePad;

public sealed record PressureThresholdFilterConfig(PressureThresholdFilterTypeEnum FilterType, double Threshold)
{
    public static readonly PressureThresholdFilterConfig None = new(PressureThresholdFilterTypeEnum.None, 0);
}
