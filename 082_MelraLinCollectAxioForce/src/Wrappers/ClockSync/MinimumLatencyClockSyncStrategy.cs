using MelraLin.Collect.AxioForce.PInvoke;
using MelraLin.Utils.Time;
using MotionCatalyst.Logging;
using System;

namespace MelraLin.Collect.AxioForce.Wrappers.ClockSync
{
    /// <summary>
    /// Multi-sample clock synchronization that selects the best (lowest RTT) sample.
    /// </summary>
    /// <remarks>
    /// This strategy performs multiple round-trip samples to the AxioForce device
    /// and selects the sample with the lowest round-trip time. This minimizes
    /// timing uncertainty since lower latency means more accurate offset calculation.
    /// 
    /// The offset is calculated as:
    /// <code>
    /// // Best sample has lowest RTT
    /// ClockOffset = (SystemTimeAtDevice) - (DeviceTimestamp)
    /// 
    /// // Where SystemTimeAtDevice is midpoint of round-trip:
    /// SystemTimeAtDevice = SystemTimeBefore + (RTT / 2)
    /// </code>
    /// 
    /// This method is more reliable than single-sample estimation when
    /// the device has variable response times.
    /// </remarks>
    public sealed class MinimumLatencyClockSyncStrategy : IClockSyncStrategy
    {
        /// <summary>
        /// Default number of synchronization samples.
        /// </summary>
        public const int DefaultIterations = 20;

        private readonly IPrecisionClock _systemClock;
        private readonly int _iterations;
        private TimeSpan _clockOffset;
        private long _bestRoundTripTicks;
        private bool _isSynchronized;
        private bool _isDisposed;

        /// <summary>
        /// Initializes a new instance of the <see cref="MinimumLatencyClockSyncStrategy"/> class.
        /// </summary>
        /// <param name="systemClock">The system precision clock to use.</param>
        /// <param name="iterations">Number of samples to take (default 20).</param>
        public MinimumLatencyClockSyncStrategy(IPrecisionClock systemClock, int iterations = DefaultIterations)
        {
            _systemClock = systemClock ?? throw new ArgumentNullException(nameof(systemClock));
            
            // Zero iterations would leave no sample and the offset would come from the initial
            // zero values.
            if (iterations < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(iterations), "Must be at least 1");
            }
            
            _iterations = iterations;
        }

        /// <inheritdoc />
        public string Name => "MinimumLatency";

        /// <inheritdoc />
        public bool IsSynchronized => _isSynchronized;

        /// <inheritdoc />
        public TimeSpan ClockOffset => _clockOffset;

        /// <summary>
        /// Gets the round-trip time of the best sample.
        /// </summary>
        public TimeSpan BestRoundTripTime => TimeSpan.FromTicks(_bestRoundTripTicks);

        /// <inheritdoc />
        public bool Synchronize()
        {
            try
            {
                // Starts at the maximum so the first sample always wins; iterations is at least 1,
                // so the best sample is always replaced.
                long minRttTicks = long.MaxValue;
                long bestSystemTimeTicks = 0;
                ulong bestSdkTimestamp = 0;

                // Warm up by calling SDK once (discard result)
                _ = AxioForceApi.axf_api_get_device_time();

                // Take multiple samples and track the best one
                for (int i = 0; i < _iterations; i++)
                {
                    // Record system time before
                    TimeSpan beforeTime = _systemClock.GetTimeSpan();
                    long beforeTicks = beforeTime.Ticks;

                    // Call AxioForce SDK
                    ulong sdkTimestamp = AxioForceApi.axf_api_get_device_time();

                    // Record system time after
                    TimeSpan afterTime = _systemClock.GetTimeSpan();
                    long afterTicks = afterTime.Ticks;

                    // Ticks are 100 ns, so an RTT of 40 ticks is 4 µs.
                    long rttTicks = afterTicks - beforeTicks;

                    // Keep the sample with lowest RTT
                    if (rttTicks < minRttTicks)
                    {
                        minRttTicks = rttTicks;
                        bestSdkTimestamp = sdkTimestamp;
                        // Midpoint of the round trip, assuming the device read its clock halfway
                        // through. Example: before 1,000,000, RTT 40 ticks gives 1,000,020 ticks.
                        bestSystemTimeTicks = beforeTicks + (rttTicks / 2);
                    }
                }

                // Store the best round-trip time
                _bestRoundTripTicks = minRttTicks;

                // Calculate offset from best sample
                long sdkTimeTicks = (long)bestSdkTimestamp * 10; // Microseconds to ticks
                // Positive when the system clock is ahead of the device clock; adding this to a
                // device time gives system time. Example: system 1,000,020 ticks, device 100,000
                // µs = 1,000,000 ticks gives an offset of 20 ticks (2 µs).
                long offsetTicks = bestSystemTimeTicks - sdkTimeTicks;

                // Set before the flag so that IsSynchronized never reports true with a stale
                // offset from this call.
                _clockOffset = TimeSpan.FromTicks(offsetTicks);
                _isSynchronized = true;

                Log.Collect.Info($"AxioForce clock synchronized ({Name}). " +
                    $"Offset: {_clockOffset.TotalMilliseconds:F3}ms, " +
                    $"Best RTT: {BestRoundTripTime.TotalMicroseconds:F1}µs ({_iterations} samples)");

                return true;
            }
            catch (Exception ex)
            {
                // Any exception, including a failed native call, leaves the previous offset and
                // synchronized state unchanged and reports false.
                Log.Collect.Error(ex, $"Failed to synchronize AxioForce clock ({Name}).");
                return false;
            }
        }

        /// <inheritdoc />
        public TimeSpan ConvertToSystemTime(ulong sdkTimestampMicros)
        {
            TimeSpan elapsed = TimeSpan.FromMicroseconds(sdkTimestampMicros);
            
            // Before synchronization the raw device time is returned, so results are on the device
            // clock, not the system clock.
            if (!_isSynchronized)
            {
                return elapsed;
            }
            
            return elapsed + _clockOffset;
        }

        /// <inheritdoc />
        public void Dispose()
        {
            // Repeated calls are no-ops; nothing else is released here.
            if (_isDisposed)
            {
                return;
            }

            _isDisposed = true;
        }
    }
}
