/*
 * Names the transition that callers pass to LightsOn and LightsOff: instant or linear dim.
 */
namespace EltaZa.LightingControl
{
    public enum LightingTransition
    {
        Instant = 0,
        LinearDim = 1,
    }
}
