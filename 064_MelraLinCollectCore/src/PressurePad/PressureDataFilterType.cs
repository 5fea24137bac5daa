/*
 * Filters for pressure data; None is explicitly 0, so it is the default.
 */
namespace MelraLin.Collect.Core.PressurePad
{
    public enum PressureDataFilterType
    {
        None = 0,
        AreaNoiseFilter2D
    }
}
