/*
 * Stages a force plate reports: initializing, ready or not ready, and measure start or stop.
 */
namespace TelnoRen.Collect.Interfaces.Structures
{
    public enum ForcePlateEvents
    {
        Initializing,
        Ready,
        NotReady,
        MeasureStart,
        MeasureStop
    };
}
