/*
 * Noise filter choice for pressure data: none, or a two-dimensional area filter.
 */
namespace MelraLin.Collect.Core.PressurePad;

public enum PressureNoiseFilterTypeEnum
{
    None,

    AreaNoiseFilter2D
}
