/*
 * Wraps the DirectShow SystemClock COM object so its reference time can be read as raw
 * 100-nanosecond ticks or as a TimeSpan, and its default timer resolution can be read or set. The
 * constructor creates the object and queries it for IReferenceClock. Dispose releases both
 * references together, and the finalizer runs Dispose if it was skipped.
 */
using System;
using System.Threading;
using DirectShowLib;
using TelnoRen.Services.Logging;

namespace TelnoRen.Utilities.Time
{
    public class PrecisionClockSystemClock : IDirectshowClock, IPrecisionClock, IDisposable
    {
        private SystemClock _clock;
        private IReferenceClock _clockInterface;
        private Thread _threadCreated;
        private bool _disposed;

        public PrecisionClockSystemClock()
        {
            _threadCreated = Thread.CurrentThread;
            try
            {
                _clock = new SystemClock();
                // The cast queries the COM object, so an unsupported interface surfaces here and
                // is logged and rethrown with the cause attached.
                _clockInterface = (IReferenceClock) _clock;
            }
            catch (Exception e)
            {
                Log.General.Error("PrecisionClockSystemClock: SystemClock does not support IReferenceClock!");
                throw new Exception("SystemClock does not support IReferenceClock!", e);
            }
        }

        ~PrecisionClockSystemClock()
        {
            if (!_disposed)
                Dispose();
        }

        public TimeSpan DefaultTimerResolution
        {
            get
            {
                // Queried on each access rather than cached; a missing interface is logged and
                // thrown.
                var timerControl = _clock as IReferenceClockTimerControl;
                if (timerControl == null)
                {
                    Log.General.Error("PrecisionClockSystemClock: SystemClock does not support IReferenceClockTimerControl!");
                    throw new Exception("SystemClock does not support IReferenceClockTimerControl!");
                }
                
                long resolution;
                int hr = timerControl.GetDefaultTimerResolution(out resolution);
                DsError.ThrowExceptionForHR(hr);
                // DirectShow reports 100 ns units, the same unit as TimeSpan ticks, so 10000
                // becomes 1 ms without scaling.
                return TimeSpan.FromTicks(resolution);
            }
            set
            {
                var timerControl = _clock as IReferenceClockTimerControl;
                if (timerControl == null)
                {
                    Log.General.Error("PrecisionClockSystemClock: SystemClock does not support IReferenceClockTimerControl!");
                    throw new Exception("SystemClock does not support IReferenceClockTimerControl!");
                }

                int hr = timerControl.SetDefaultTimerResolution(value.Ticks);
                DsError.ThrowExceptionForHR(hr);
            }
        }

        public ClockEpoch Epoch
        {
            get { return ClockEpoch.System; }
        }

        public long GetTime()
        {
            long time;
            _clockInterface.GetTime(out time);
            return time;
        }

        public TimeSpan GetTimeSpan()
        {
            long time;
            _clockInterface.GetTime(out time);
            return TimeSpan.FromTicks(time);
        }

        public void Dispose()
        {
            // Repeat calls return early, so the references are released only once.
            if (_disposed)
                return;

            ComUtils.ReleaseComObject(ref _clockInterface);
            ComUtils.ReleaseComObject(ref _clock);
            _disposed = true;
        }

        /// <summary>
        /// Hands out the instance's own reference, which Dispose releases, so callers must not use
        /// it after disposal.
        /// </summary>
        public IReferenceClock GetClock()
        {
            return _clockInterface;
        }
    }
}
