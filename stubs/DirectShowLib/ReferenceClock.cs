// Stand-in for DirectShowLib (COM interop for DirectShow): the reference clock interfaces. A reference
// clock counts reference time, in 100-nanosecond units; SystemClock implements both.
namespace DirectShowLib
{
    public interface IReferenceClock
    {
        /// <summary>
        /// Reads the current reference time (100 ns units); returns an HRESULT.
        /// </summary>
        int GetTime(out long pTime);
    }

    public interface IReferenceClockTimerControl
    {
        /// <summary>
        /// Reads the timer resolution the clock asks for (100 ns units); returns an HRESULT.
        /// </summary>
        int GetDefaultTimerResolution(out long pTimerResolution);

        /// <summary>
        /// Sets the timer resolution the clock asks for (100 ns units); returns an HRESULT.
        /// </summary>
        int SetDefaultTimerResolution(long timerResolution);
    }
}
