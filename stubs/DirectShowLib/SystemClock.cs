// Stand-in for DirectShowLib (COM interop for DirectShow): the DirectShow system reference clock. It is a
// plain object here that reads the machine's monotonic high-resolution counter, in 100 ns reference time.
// Its class id is the one of the OS class (CLSID_SystemClock), so Windows code can create the real clock by it.
using System.Diagnostics;

namespace DirectShowLib
{
    [System.Runtime.InteropServices.Guid("e436ebb1-524f-11ce-9f53-0020af0ba770")] // CLSID_SystemClock (uuids.h)
    public class SystemClock : IReferenceClock, IReferenceClockTimerControl
    {
        private const int S_OK = 0;
        private const long ReferenceTimeUnitsPerSecond = 10000000;

        /// <summary>
        /// The system clock asks for a 1 ms timer resolution (10,000 units) until told otherwise.
        /// There is no system timer to tune here, so the request is only kept.
        /// </summary>
        private long _timerResolution = 10000;

        public int GetTime(out long pTime)
        {
            long timestamp = Stopwatch.GetTimestamp();
            long frequency = Stopwatch.Frequency;
            // Whole seconds and the remainder are scaled apart so the product cannot overflow.
            pTime = timestamp / frequency * ReferenceTimeUnitsPerSecond
                    + timestamp % frequency * ReferenceTimeUnitsPerSecond / frequency;
            return S_OK;
        }

        public int GetDefaultTimerResolution(out long pTimerResolution)
        {
            pTimerResolution = _timerResolution;
            return S_OK;
        }

        public int SetDefaultTimerResolution(long timerResolution)
        {
            _timerResolution = timerResolution;
            return S_OK;
        }
    }
}
