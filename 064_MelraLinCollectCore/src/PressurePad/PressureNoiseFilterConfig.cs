/*
 * Noise filter type plus its parameters; None pairs the None type with a null parameter array.
 */
namespace MelraLin.Collect.Core.PressurePad;

public sealed record PressureNoiseFilterConfig(PressureNoiseFilterTypeEnum FilterType, params double[] FilterParameters)
{
    public static readonly PressureNoiseFilterConfig None = new(PressureNoiseFilterTypeEnum.None, null);
}
