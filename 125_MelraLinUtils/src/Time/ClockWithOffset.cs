/*
 * Shifts every reading of a wrapped clock by a settable Offset while keeping that clock's epoch,
 * and disposes the owned source at most once.
 */
using System;

namespace MelraLin.Utils.Time
{
    class ClockWithOffset : IPrecisionClock
    {
        private readonly Owned<IPrecisionClock> _source;
        private bool _isDisposed;

        public ClockWithOffset(Owned<IPrecisionClock> source)
        {
            _source = source ?? throw new ArgumentNullException(nameof(source));
        }

        public TimeSpan Offset { get; set; }
        public ClockEpoch Epoch => _source.Object.Epoch;

        public void Dispose()
        {
            if (_isDisposed) return;
            try
            {
                _source.Dispose();
            }
            finally
            {
                // Set in finally so that a throwing source is not disposed again on a later call.
                _isDisposed = true;
            }
        }

        public TimeSpan GetTimeSpan() => _source.Object.GetTimeSpan() + Offset;
    }
}
