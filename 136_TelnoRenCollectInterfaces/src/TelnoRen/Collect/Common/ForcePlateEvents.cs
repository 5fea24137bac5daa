/*
 * Lists force plate states: initializing, readiness, and measurement start and stop.
 */
namespace TelnoRen.Collect.Common
{
    public enum ForcePlateEvents
    {
        Initializing = 0,
        Ready        = 1,
        NotReady     = 2,
        MeasureStart = 3,
        MeasureStop  = 4,
    }
}
