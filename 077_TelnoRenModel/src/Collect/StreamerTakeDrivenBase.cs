/*
 * Base for streamers that replay in-memory take frames instead of live hardware. Subclasses supply
 * every frame through GetRawFrames. GetFrames asks the ITakePlaybackDriver for the current take
 * time on the given clock and returns only frames not yet delivered. Start lazily creates a
 * precision clock and sets Measuring, and disposing the handle it returns releases that clock so
 * Start can run again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using MelraLin.MotionCatalyst.DomainModel.Types;
using TelnoRen.Utilities.Time;

namespace TelnoRen.Model.Collect;

public abstract class StreamerTakeDrivenBase<TFrame> : IDisposable where TFrame : ITimeSample<TFrame>
{
    /// <summary>
    /// Take time of the previous GetFrames call; it is null until the first call, which seeds it.
    /// </summary>
    private TimeSpan? _lastReadTakeTime;

    private readonly IPrecisionClockFactory _clockFactory;
    protected readonly ITakePlaybackDriver _takePlaybackDriver;

    protected IPrecisionClock Clock;

    /// <summary>Template method where inheriting classes return the frames they have in memory.</summary>
    protected abstract IReadOnlyList<TFrame> GetRawFrames();

    protected StreamerTakeDrivenBase(IPrecisionClockFactory clockFactory, ITakePlaybackDriver takePlaybackDriver)
    {
        _clockFactory = clockFactory;
        _takePlaybackDriver = takePlaybackDriver ?? throw new ArgumentNullException(nameof(takePlaybackDriver));

        ArgumentNullException.ThrowIfNull(clockFactory);
    }

    private bool _isDisposed;
    public void Dispose()
    {
        if (_isDisposed) return;
        try
        {
            Clock?.Dispose();
        }
        finally
        {
            // Set in finally so that a Clock.Dispose that throws still marks the object disposed,
            // and any later Dispose does nothing.
            _isDisposed = true;
        }
    }

    public void Initialize()
    {
    }

    public IDisposable Start()
    {
        if (Measuring) { throw new InvalidOperationException("Already started"); }

        // A clock left over from an earlier session is reused; a new one is created only when
        // Clock is null.
        Clock ??= _clockFactory.CreateClock(true);
        Measuring = true;
        var disposable = Disposable.Create(() =>
        {
            Clock?.Dispose();
            Clock = null;

            Measuring = false;
        });

        return disposable;
    }

    public bool Measuring { get; private set; }

    public IReadOnlyList<TFrame> GetFrames(IPrecisionClock clock)
    {
        if (_takePlaybackDriver == null)
        {
            return Array.Empty<TFrame>();
        }

        var nowTakeTime = _takePlaybackDriver.GetTime(clock);
        var nowSystemTime = clock.GetTimeSpan();

        var frames = GetRawFrames();

        if (_lastReadTakeTime == null)
        {
            _lastReadTakeTime = nowTakeTime;
            return frames.Where(f => f.Time >= nowTakeTime && f.Time < (nowTakeTime + nowSystemTime) - nowTakeTime).ToArray();
        }
        else
        {
            // Frames are put in time order and limited to the half-open window from the previous
            // take time up to the current one. When playback wraps past the take end, the current
            // time is below the previous one, so that call returns no frames.
            var i = frames.Select(f => f).OrderBy(f => f.Time).Where(f => f.Time >= _lastReadTakeTime.Value && f.Time < nowTakeTime).ToArray();
            _lastReadTakeTime = nowTakeTime;
            return i;
        }
    }
}
