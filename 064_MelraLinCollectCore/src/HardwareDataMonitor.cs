/*
 * Measures the timing of incoming hardware sample batches and derives rolling averages of samples
 * per second, batches per second and samples per batch. OnBatchReceived is the entry point. Under
 * a lock it adds the batch to a one-second window of sample timestamps and a one-second window of
 * batch start timestamps, and it can check for repeated timestamps. Then it recomputes the
 * averages and raises SampleBatchReceived. With debug logging on, it also collects samples for a
 * trace summary that is written on the first batch after each ten-second period. OnStarted clears
 * the windows and the counter before a new run.
 */
using System.Linq;

using MelraLin.Utils.Extensions;

using MotionCatalyst.Logging;

using UnitsNet;

namespace MelraLin.Collect.Core;

public sealed class HardwareDataMonitor
{
    private readonly string _logName;

    private readonly TimeSpan _batchRingBufferDuration = TimeSpan.FromSeconds(1.0);

    private readonly List<TimeSpan> _batchTimeRingBuffer = [];

    /// <summary>
    /// Holds the last timestamp of the previous batch, so a repeat across a batch boundary is also
    /// caught. It is null until the first batch arrives.
    /// </summary>
    private TimeSpan? _lastTimestampInPrevBatch;

    private RecurringStats _recurringStats;

    private readonly TimeSpan _recurringLogPeriod = TimeSpan.FromSeconds(10.0);

    private readonly TimeSpan _sampleRingBufferDuration = TimeSpan.FromSeconds(1.0);

    private readonly List<TimeSpan> _sampleTimeRingBuffer = [];

    private readonly Func<DateTimeOffset> _nowProvider;

    public double AverageSamplesPerSecond { get; private set; }

    public double AverageSamplesPerBatch { get; private set; }

    public double AverageBatchesPerSecond { get; private set; }

    public uint SamplesReceivedSinceStart { get; private set; }

    public event Action SampleBatchReceived;

    public event Action DuplicateTimestampsDetected;

    private readonly Lock _syncRoot = new();

    public HardwareDataMonitor(string logName, Func<DateTimeOffset> nowProvider = null)
    {
        _logName = logName ?? throw new ArgumentNullException(nameof(logName));
        _nowProvider = nowProvider ?? (() => DateTimeOffset.Now);

        _recurringStats = new RecurringStats(_nowProvider());
    }

    public void OnStarted()
    {
        using var lockScope = _syncRoot.EnterScope();

        ResetStats();
    }

    public void OnStopped()
    {
    }

    public void OnBatchReceived(IList<TimeSpan> timestamps)
    {
        // Empty input is ignored, so the [0] and [^1] lookups below always have an element.
        if (timestamps == null || timestamps.Count == 0)
            return;

        using var lockScope = _syncRoot.EnterScope();

        try
        {
            AppendToRingBuffer(_sampleTimeRingBuffer, timestamps, _sampleRingBufferDuration);
            // Only each batch's first timestamp goes into this window, which makes its rate a
            // count of batches per second.
            AppendToRingBuffer(_batchTimeRingBuffer, timestamps[0], _batchRingBufferDuration);

            SamplesReceivedSinceStart += (uint) timestamps.Count;

            // The duplicate check runs only when a handler is attached.
            if (DuplicateTimestampsDetected != null)
            {
                // With no previous batch, MinValue is prepended as a placeholder.
                var lastTimestampInPrevBatch = _lastTimestampInPrevBatch ?? TimeSpan.MinValue;
                var timestampsWithPrev = Enumerable.Prepend(timestamps, lastTimestampInPrevBatch).ToList();
                // Distinct compares every timestamp, not just neighbours. For example, a previous
                // last value of 5 ms and a batch [5, 6, 7] ms gives 4 items but 3 distinct values,
                // so the event fires.
                var hasDuplicate = timestampsWithPrev.Distinct().Count() != timestampsWithPrev.Count;
                if (hasDuplicate)
                    DuplicateTimestampsDetected();
            }

            _lastTimestampInPrevBatch = timestamps[timestamps.Count - 1];

            var batchDuration = _sampleTimeRingBuffer[^1] - _sampleTimeRingBuffer[0];
            var batchIntervalTime = _batchTimeRingBuffer[^1] - _batchTimeRingBuffer[0];

            // N timestamps span N-1 intervals: 101 samples over 1.0 s give 100 per second. A zero
            // span keeps the previous average.
            if (batchDuration > TimeSpan.Zero)
                AverageSamplesPerSecond = (_sampleTimeRingBuffer.Count - 1) / batchDuration.TotalSeconds;

            if (batchIntervalTime > TimeSpan.Zero)
                AverageBatchesPerSecond = (_batchTimeRingBuffer.Count - 1) / batchIntervalTime.TotalSeconds;

            // For example, 100 samples/s divided by 10 batches/s gives 10 samples per batch.
            if (AverageBatchesPerSecond > 0)
                AverageSamplesPerBatch = AverageSamplesPerSecond / AverageBatchesPerSecond;

            SampleBatchReceived?.Invoke();

            if (Log.Collect.IsDebugEnabled)
                _recurringStats.Samples.AddRange(timestamps);
            LogStatsIfEnoughTimePassed(_recurringStats);
        }
        catch (Exception e)
        {
            // Exceptions, including those from event handlers, are logged here and not rethrown.
            Log.Collect.Error(e, "Exception.");
        }
    }

    private void LogStatsIfEnoughTimePassed(RecurringStats recurringStats)
    {
        ArgumentNullException.ThrowIfNull(recurringStats);

        if (!Log.Collect.IsDebugEnabled)
            return;

        var samples = recurringStats.Samples;
        if (samples.Count == 0)
            return;

        var now = _nowProvider();
        // Until the period has passed since CreatedOn, samples keep accumulating in the same stats
        // object.
        if (now - recurringStats.CreatedOn < _recurringLogPeriod)
            return;

        var totalDuration = samples[^1] - samples[0];
        if (totalDuration <= TimeSpan.Zero)
            return;

        var avgSampleRate = Frequency.FromHertz((samples.Count - 1) / totalDuration.TotalSeconds);
        var avgSampleRateFormatted = avgSampleRate.Hertz.ToString("0") + " Hz";

        Log.Collect.Trace($"[{_logName}] count {samples.Count}, duration {totalDuration:g}, avg sample rate {avgSampleRateFormatted}, last time {samples[^1]:g}");

        // A new object starts the next period with an empty sample list.
        _recurringStats = new RecurringStats(_nowProvider());
    }

    /// <summary>
    /// The loop scans from the oldest entry, skips entries equal to TimeSpan.Zero, and cuts
    /// everything before the first entry within the window of the new timestamp. For example, with
    /// a 1 s window, [0.2, 0.9] plus 1.5 becomes [0.9, 1.5].
    /// </summary>
    private static void AppendToRingBuffer(List<TimeSpan> ringBuffer, TimeSpan timestamp, TimeSpan averageWindow)
    {
        ringBuffer.Add(timestamp);

        for (var i = 0; i < ringBuffer.Count; ++i)
        {
            var item = ringBuffer[i];
            if (item == default)
                continue;

            if (timestamp - item > averageWindow)
                continue;

            ringBuffer.RemoveRange(0, i);
            break;
        }
    }

    /// <summary>
    /// Trims the same way as the single-timestamp overload, measured from the newest appended
    /// timestamp.
    /// </summary>
    private static void AppendToRingBuffer(List<TimeSpan> ringBuffer, IEnumerable<TimeSpan> timestamps, TimeSpan averageWindow)
    {
        ringBuffer.AddRange(timestamps);

        if (ringBuffer.Count == 0)
            return;

        var lastTimestamp = ringBuffer[^1];

        for (var i = 0; i < ringBuffer.Count; ++i)
        {
            var item = ringBuffer[i];
            if (item == default)
                continue;

            if (lastTimestamp - item > averageWindow)
                continue;

            ringBuffer.RemoveRange(0, i);
            break;
        }
    }

    /// <summary>
    /// The average properties keep their last values until the next batch recomputes them.
    /// </summary>
    private void ResetStats()
    {
        _sampleTimeRingBuffer.Clear();
        _batchTimeRingBuffer.Clear();

        SamplesReceivedSinceStart = 0;

        _recurringStats = new RecurringStats(DateTimeOffset.Now);
    }

    private sealed class RecurringStats
    {
        public readonly DateTimeOffset CreatedOn;

        public readonly IList<TimeSpan> Samples = new List<TimeSpan>();

        public RecurringStats(DateTimeOffset createdOn)
        {
            CreatedOn = createdOn;
        }
    }
}
