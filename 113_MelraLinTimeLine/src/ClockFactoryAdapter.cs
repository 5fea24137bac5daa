/*
 * Wraps one precision clock so it can be handed out through a factory. Every clock that
 * CreateClock returns reads Epoch and time straight from that one shared clock. A high-precision
 * request also asks the clock, when it supports configuration, to honor the adapter's
 * MinResolution, and that request lasts until the returned clock is disposed.
 */
using System;
using TelnoRen.Utilities.Time;

namespace MelraLin.TimeLine;

public class ClockFactoryAdapter : IPrecisionClockFactory, IPrecisionClockCapabilities, IDisposable
{
    public ClockFactoryAdapter(IPrecisionClock clock)
    {
        Clock = clock;
        // Resolutions are copied only when the clock reports capabilities; otherwise both stay
        // TimeSpan.Zero.
        if (clock is IPrecisionClockCapabilities cap)
        {
            MinResolution = cap.MinResolution;
            MaxResolution = cap.MaxResolution;
        }
    }

    #region IPrecisionClockCapabilities

    public TimeSpan MinResolution { get; }
    public TimeSpan MaxResolution { get; }

    #endregion

    public IPrecisionClock Clock { get; }

    /// <inheritdoc />
    public void Dispose()
    {
    }

    #region IPrecisionClockFactory implementation

    /// <inheritdoc />
    public IPrecisionClock CreateClock(bool highPrecision)
    {
        if (highPrecision)
        {
            return new ClockFactoryAdapterClock(Clock, MinResolution);
        }

        return new ClockFactoryAdapterClock(Clock, null);
    }

    #endregion

    public sealed class ClockFactoryAdapterClock : IPrecisionClock, IDisposable
    {
        private readonly IPrecisionClock _clock;
        private IDisposable? _resolutionConfig;

        public ClockFactoryAdapterClock(IPrecisionClock clock, TimeSpan? resolution)
        {
            _clock = clock ?? throw new ArgumentNullException(nameof(clock));
            if (resolution != null)
            {
                var clockConfig = clock as IPrecisionClockConfig;
                // Without IPrecisionClockConfig no request is made and _resolutionConfig stays
                // null, so Dispose does nothing.
                _resolutionConfig = clockConfig?.AdviseRequiredResolution(resolution.Value);
            }
        }

        #region IPrecisionClock

        public void Dispose()
        {
            _resolutionConfig?.Dispose();
            // Clearing the handle makes a second Dispose a no-op.
            _resolutionConfig = null;
        }

        /// <inheritdoc />
        public ClockEpoch Epoch => _clock.Epoch;

        /// <inheritdoc />
        public TimeSpan GetTimeSpan()
        {
            return _clock.GetTimeSpan();
        }

        #endregion
    }
}
