using MelraLin.Collect.Core.Calibration;
using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Time;

namespace MelraLin.Collect.Core.ForcePlate;

/// <summary>
/// A pull-based force plate streamer backed by an <see cref="IForcePlateSimulator"/>.
/// Data is generated on demand from a high-resolution clock rather than being
/// wall-clock paced — the downstream observer sets the pace.
/// </summary>
public sealed class ForcePlateSimulatorStreamer : IForcePlateStreamer
{
    /// <summary>
    /// One sample per millisecond, so sample index n lies n ms after the epoch.
    /// </summary>
    private static readonly TimeSpan SamplePeriod = TimeSpan.FromMilliseconds(1);

    private readonly ForcePlateAddress _address;
    private readonly ForcePlateDataVersion _dataVersion;
    private readonly IPrecisionClockFactory _clockFactory;

    /// <summary>
    /// volatile lets Read pick up a simulator or clock swapped on another thread without locking.
    /// </summary>
    private volatile IForcePlateSimulator _simulator;
    private volatile IPrecisionClock? _clock;
    private long _lastEmittedSampleIndex;
    private bool _disposed;

    /// <summary>
    /// The clock reading that sample index zero corresponds to. Set in
    /// <see cref="Start"/>, either to the clock reading at that moment or
    /// to <see cref="SharedReferenceTime"/> when it is set.
    /// </summary>
    private TimeSpan _simulationEpoch = TimeSpan.Zero;

    /// <summary>
    /// Set by <see cref="Start"/>; the first <see cref="Read"/> after
    /// <see cref="Start"/> returns no samples.
    /// </summary>
    private bool _firstRead = true;

    public ForcePlateSimulatorStreamer(
        ForcePlateIdentifier identifier,
        IForcePlateSimulator simulator,
        IPrecisionClockFactory clockFactory,
        ZeroLevelMethod zeroLevelMethod = ZeroLevelMethod.Normal)
    {
        ArgumentNullException.ThrowIfNull(identifier);
        ArgumentNullException.ThrowIfNull(simulator);
        ArgumentNullException.ThrowIfNull(clockFactory);
        Identifier = identifier;
        _simulator = simulator;
        _address = new ForcePlateAddress(identifier.Identifier, identifier.Type);
        _dataVersion = identifier.Type.GetVersionFromType();
        _clockFactory = clockFactory;
        ZeroLevelMethod = zeroLevelMethod;
    }

    /// <summary>
    /// When set, <see cref="Start"/> uses this instant as the simulation's
    /// epoch, so the sample indices line up with a concurrently running
    /// sibling stream that uses the same reference.
    /// </summary>
    public TimeSpan? SharedReferenceTime { get; set; }

    /// <summary>
    /// Swaps the backing simulator. Subsequent <see cref="Read"/> calls use
    /// the new simulator; the clock continues from the last-emission time.
    /// </summary>
    public void UpdateSimulator(IForcePlateSimulator simulator)
    {
        ArgumentNullException.ThrowIfNull(simulator);
        _simulator = simulator;
    }

    public bool Measuring => _clock is not null;

    public bool Ready => true;

    public ZeroLevelMethod ZeroLevelMethod { get; }

    public ForcePlateIdentifier Identifier { get; }

    public ForcePlateAddress Address => _address;

    /// <summary>
    /// Creates and starts a clock. The epoch is the clock reading at start,
    /// unless <see cref="SharedReferenceTime"/> is set, in which case that
    /// instant is used as the epoch and the samples before the current
    /// clock reading are skipped.
    /// </summary>
    public IDisposable Start()
    {
        IPrecisionClock clock = _clockFactory.CreateClock(true);
        TimeSpan clockReadingAtStart = clock.GetTimeSpan();

        _simulationEpoch = SharedReferenceTime ?? clockReadingAtStart;

        _lastEmittedSampleIndex = 0;

        // Example: shared = 10 s and clock = 10.5 s give a skip of 500 samples, so emission starts
        // at index 500.
        if (SharedReferenceTime is { } shared && clockReadingAtStart > shared)
        {
            // Too late to include the very first samples; skip the ones
            // that lie before the clock reading at start.
            TimeSpan remaining = clockReadingAtStart - shared;
            _lastEmittedSampleIndex = remaining.Ticks / SamplePeriod.Ticks;
        }

        _firstRead = true;
        _clock = clock;

        // Disposing the handle clears _clock first, which makes Measuring false and makes Read
        // return empty lists, and then disposes the clock.
        return new System.Reactive.Disposables.CompositeDisposable(
            System.Reactive.Disposables.Disposable.Create(() => _clock = null),
            clock);
    }

    public RawForceSampleList Read(TimeSpan timeout)
    {
        IPrecisionClock? clock = _clock;
        if (clock is null)
        {
            return new RawForceSampleList(_dataVersion, Identifier, Array.Empty<RawForceSample>());
        }

        TimeSpan simulationTime = clock.GetTimeSpan();

        // The first read after Start emits nothing.
        if (_firstRead)
        {
            _firstRead = false;
            return new RawForceSampleList(_dataVersion, Identifier, Array.Empty<RawForceSample>());
        }

        TimeSpan elapsed = simulationTime - _simulationEpoch;

        // Integer division floors, so a partial millisecond is emitted on a later Read.
        long currentSampleIndex = elapsed.Ticks / SamplePeriod.Ticks;

        // Nothing new has elapsed, or the clock reading is before the epoch.
        if (currentSampleIndex <= _lastEmittedSampleIndex)
        {
            return new RawForceSampleList(_dataVersion, Identifier, Array.Empty<RawForceSample>());
        }

        // Cap the number of samples generated per Read to prevent unbounded
        // memory growth when the downstream observer falls behind. Two
        // seconds' worth of samples (2000 at 1 kHz) is kept at most.
        const int maxSamplesPerRead = 2000;
        long firstSampleIndex = _lastEmittedSampleIndex;
        long lastSampleExclusive = currentSampleIndex;

        if (lastSampleExclusive - firstSampleIndex > maxSamplesPerRead)
        {
            // Example: 5000 pending samples keep only the last 2000; the older ones are dropped
            // for good.
            firstSampleIndex = lastSampleExclusive - maxSamplesPerRead;
        }

        List<RawForceSample> samples = new((int)(lastSampleExclusive - firstSampleIndex));

        // A local copy keeps the whole batch on one simulator even if UpdateSimulator runs during
        // the loop.
        IForcePlateSimulator simulator = _simulator;

        for (long sampleIndex = firstSampleIndex; sampleIndex < lastSampleExclusive; sampleIndex++)
        {
            // The simulator gets the time relative to the epoch, while the emitted sample carries
            // the absolute clock time.
            TimeSpan sampleTime = TimeSpan.FromTicks(sampleIndex * SamplePeriod.Ticks);
            float[] channels = simulator.GetChannels(sampleTime);
            TimeSpan absoluteTime = _simulationEpoch + sampleTime;

            samples.Add(new RawForceSample(
                ForcePlateDataChannels.V2Indices.AllChannels,
                ForcePlateDataChannels.V2Indices.AllChannelsLookup,
                channels,
                absoluteTime));
        }

        // The next Read continues from here, so samples are never emitted twice.
        _lastEmittedSampleIndex = lastSampleExclusive;

        return new RawForceSampleList(_dataVersion, Identifier, samples);
    }

    public void Initialize()
    {
        // No hardware to initialize — the clock is started in Start().
    }

    public void Dispose()
    {
        if (_disposed)
        {
            return;
        }

        _disposed = true;
        // This disposes only the current clock; any handle returned by Start still owns its own
        // clock.
        _clock?.Dispose();
    }
}
