/*
 * Replays the frames of a recorded take in step with a playback driver. Start supplies a precision
 * clock. Each GetFrames call asks the driver for the current take time and returns the frames from
 * GetRawFrames that fall after the previous call's take time and at or before the current one.
 */
using System.Reactive.Disposables;
using MelraLin.MotionCatalyst.DomainModel.Types;
using MelraLin.Utils.Time;

namespace TelnoRen.Model.Collect;

public abstract class StreamerTakeDrivenBase<TFrame> : IDisposable
    where TFrame : ITimeSample<TFrame>
{
    /// <summary>
    /// Null until the first GetFrames call, and not reset when measuring stops.
    /// </summary>
    private TimeSpan? _lastReadTakeTime = null;

    private readonly IPrecisionClockFactory _clockFactory;
    protected readonly ITakePlaybackDriver _takePlaybackDriver;

    protected IPrecisionClock? Clock;

    bool _isDisposed;
    public void Dispose()
    {
        if (_isDisposed) return;
        try
        {
            Clock?.Dispose();
        }
        finally
        {
            // Set in finally, so a second Dispose does nothing even if disposing the clock threw.
            _isDisposed = true;
        }
    }

    protected abstract IReadOnlyList<TFrame> GetRawFrames();

    protected StreamerTakeDrivenBase(
        IPrecisionClockFactory clockFactory,
        ITakePlaybackDriver takePlaybackDriver)
    {
        _clockFactory = clockFactory;
        _takePlaybackDriver = takePlaybackDriver ?? throw new ArgumentNullException(nameof(takePlaybackDriver));
        ArgumentNullException.ThrowIfNull(clockFactory);
    }

    // It seems we don't need to initialize anything
    public void Initialize()
    {
        ;
    }

    public IDisposable Start()
    {
        if (Measuring)
            throw new InvalidOperationException("Already started");

        // Create a precision clock if we don't have one
        Clock ??= _clockFactory.CreateClock(true);
        Measuring = true;
        // Disposing the returned handle drops the clock and clears Measuring, so Start can be
        // called again.
        return Disposable.Create(() =>
        {
            Clock?.Dispose();
            Clock = null;
            Measuring = false;
        });
    }

    public bool Measuring { get; private set; }

    public IReadOnlyList<TFrame> GetFrames(IPrecisionClock clock)
    {
        // Needs to be our own clock!!

        if (_takePlaybackDriver == null)
            return Array.Empty<TFrame>();

        var nowTakeTime = _takePlaybackDriver.GetTime(clock);

        var nowSystemTime = clock.GetTimeSpan();

        var frames = GetRawFrames();

        // Return everything, but not future frames
        if (_lastReadTakeTime == null)
        {
            _lastReadTakeTime = nowTakeTime;
            // The first call returns every frame up to now in GetRawFrames order; later calls sort
            // by time. For frames at 0, 10, 20 and 30 ms, a first call at 15 ms returns 0 and 10,
            // and a next call at 30 ms returns 20 and 30.
            return frames.Where(f => f.TimeSpan <= nowTakeTime)
                .ToArray();
        }
        else
        {
            var newframes = frames
                .Select(f => f)
                .OrderBy(f => f.TimeSpan)
                .Where(f => f.TimeSpan > _lastReadTakeTime
                      && f.TimeSpan <= nowTakeTime)
                .ToArray();

            _lastReadTakeTime = nowTakeTime;

            return newframes;
        }
    }
}
