using System;
using TelnoRen.Utilities.Time;
using Vanara.PInvoke;

namespace MelraLin.Win32.Time
{
    /// <summary>
    /// Clock on the multimedia timer (timeGetTime): milliseconds since the machine started. While it
    /// lives it asks Windows for its resolution with timeBeginPeriod, and gives it back on Dispose.
    /// </summary>
    public sealed class PrecisionClockMultiMedia : IPrecisionClock
    {
        private readonly object _lock = new object();
        private readonly uint _periodMs;
        private bool _isDisposed;
        private uint _lastTime;
        private long _wraps;

        public static TimeSpan MinResolution => TimeSpan.FromMilliseconds(PrecisionTimerMultimedia.Capabilities.wPeriodMin);

        public static TimeSpan MaxResolution => TimeSpan.FromMilliseconds(PrecisionTimerMultimedia.Capabilities.wPeriodMax);

        /// <summary>
        /// 1 ms, or the nearest resolution the system supports.
        /// </summary>
        public PrecisionClockMultiMedia() : this(TimeSpan.FromMilliseconds(1))
        {
        }

        /// <summary>
        /// The resolution is kept within MinResolution and MaxResolution.
        /// </summary>
        public PrecisionClockMultiMedia(TimeSpan resolution)
        {
            var ms = (uint)Math.Round(resolution.TotalMilliseconds);
            _periodMs = Math.Min(Math.Max(ms, PrecisionTimerMultimedia.Capabilities.wPeriodMin), PrecisionTimerMultimedia.Capabilities.wPeriodMax);
            WinMm.timeBeginPeriod(_periodMs);
            _lastTime = WinMm.timeGetTime();
        }

        public ClockEpoch Epoch => ClockEpoch.Uptime;

        /// <summary>
        /// timeGetTime wraps after 2^32 ms (about 49.7 days); each wrap seen is counted so the value
        /// keeps growing.
        /// </summary>
        public TimeSpan GetTimeSpan()
        {
            lock (_lock)
            {
                var now = WinMm.timeGetTime();
                if (now < _lastTime)
                    _wraps++;
                _lastTime = now;
                return TimeSpan.FromMilliseconds((_wraps << 32) + now);
            }
        }

        public void Dispose()
        {
            lock (_lock)
            {
                if (_isDisposed)
                    return;
                _isDisposed = true;
            }

            WinMm.timeEndPeriod(_periodMs);
        }
    }
}
