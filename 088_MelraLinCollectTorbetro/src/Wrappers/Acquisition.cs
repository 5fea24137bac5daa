/*
 * Turns the device's data stream callbacks into a timestamped observable of frame batches. Each
 * callback clones the force data of every frame, stamps the batch with a clock time and a layout
 * generation, and writes it to a bounded single-reader channel. A background task drains the
 * channel and republishes each item through a subject, so subscribers run off the callback thread.
 * No data is produced until EnsureClockStarted creates the clock, and StopClock drops it again.
 */
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Channels;
using TelroDex;
using MelraLin.Utils.Extensions;
using MotionCatalyst.Logging;
using TelnoRen.Utilities.Time;

namespace MelraLin.Collect.Torbetro.Wrappers;

internal sealed class Acquisition : IDisposable
{
    /// <summary>
    /// Counts callbacks since the clock was last actually read; used to extrapolate times between
    /// real reads.
    /// </summary>
    private int _lastClockCheckCounter = 0;
    private readonly Lock _clockLock = new();
    private TimeSpan _lastClockValue = TimeSpan.Zero;
    private readonly TorbetroDevice _device;
    private readonly Channel<(float[][] Data, TimeSpan TimeSpan, long Generation)> _channel;
    private readonly Subject<(float[][] Data, TimeSpan TimeSpan, long Generation)> _subject;
    private readonly CancellationTokenSource _cts;
    private readonly Task _workerTask;
    private readonly IPrecisionClockFactory _clockFactory;
    private readonly Func<long> _layoutGeneration;
    private IPrecisionClock? _clock;
    private volatile bool _isDisposed;

    public Acquisition(TorbetroDevice device, IPrecisionClockFactory clockFactory, Func<long> layoutGeneration)
    {
        ArgumentNullException.ThrowIfNull(device);
        ArgumentNullException.ThrowIfNull(clockFactory);
        ArgumentNullException.ThrowIfNull(layoutGeneration);
        _device = device;
        _clockFactory = clockFactory;
        _layoutGeneration = layoutGeneration;

        // With DropOldest, a slow subscriber loses the oldest of 1024 queued batches rather than
        // blocking the device callback.
        var options = new BoundedChannelOptions(capacity: 1024)
        {
            SingleWriter = true,
            SingleReader = true,
            FullMode = BoundedChannelFullMode.DropOldest,
        };

        _channel = Channel.CreateBounded<(float[][] Data, TimeSpan TimeSpan, long Generation)>(options);
        _subject = new();
        _cts = new CancellationTokenSource();

        _device.OnDataStream += OnDataStreamCallback;
        // The worker runs for the object's lifetime; Dispose cancels it and waits for it to end.
        _workerTask = Task.Run(() => ProcessQueueAsync(_cts.Token));
        DataWithTimeObs = _subject.AsObservable();
        // Fixed at 1000, which makes the clock check interval in TryGetClockValue 1000 / 2 = 500,
        // inside the 100 to 500 clamp.
        SamplingFreq = 1000;
    }

    public IObservable<(float[][] Data, TimeSpan TimeSpan, long Generation)> DataWithTimeObs { get; }

    public int SamplingFreq { get; }

    public void EnsureClockStarted()
    {
        // Starting is idempotent; resetting the counter to 0 makes the next callback read the real
        // clock.
        using var _ = _clockLock.EnterScope();
        if (_clock is not null) return;

        _clock = _clockFactory.CreateClock(true);
        _lastClockCheckCounter = 0;
        _lastClockValue = TimeSpan.Zero;
    }

    public void StopClock()
    {
        using var _ = _clockLock.EnterScope();
        _clock?.Dispose();
        _clock = null;
        _lastClockCheckCounter = 0;
        _lastClockValue = TimeSpan.Zero;
    }

    private void OnDataStreamCallback(DataFrame[] frames)
    {
        if (_isDisposed) return;
        var generation = _layoutGeneration(); // captured BEFORE cloning
        // Batches arriving while no clock exists are dropped entirely, not queued.
        if (TryGetClockValue() is not { } timeSpan) return;

        var clonedFrames = new float[frames.Length][];
        for (var i = 0; i < frames.Length; i++)
        {
            var src = frames[i].forceData;
            clonedFrames[i] = new float[src.Length];
            // BlockCopy counts bytes, hence the length times sizeof(float); the queued item gets
            // arrays of its own.
            Buffer.BlockCopy(src, 0, clonedFrames[i], 0, src.Length * sizeof(float));
        }

        // The result is ignored; once Dispose completes the writer, writes fail silently.
        _ = _channel.Writer.TryWrite((clonedFrames, timeSpan, generation));
    }

    private async Task ProcessQueueAsync(CancellationToken ct)
    {
        try
        {
            await foreach (var item in _channel.Reader.ReadAllAsync(ct))
            {
                try
                {
                    // An exception from a subscriber is logged per item, so the loop keeps
                    // delivering later batches.
                    _subject.OnNext(item);
                }
                catch (Exception ex)
                {
                    Log.Collect.Error(ex, "Error processing queued frame");
                }
            }
        }
        catch (OperationCanceledException)
        {
            // Normal shutdown.
        }
        catch (Exception ex)
        {
            Log.Collect.Error(ex, "Worker thread error");
        }
    }

    private TimeSpan? TryGetClockValue()
    {
        var checkFreq = (SamplingFreq / 2).Clamp(100, 500);

        using var _ = _clockLock.EnterScope();
        if (_clock is null) return null;

        // Each callback counts as one sample period. With checkFreq 500: tick 0 reads the clock
        // and sets the counter to 1; tick 250 returns the last value plus 250 / 1000 = 0.25 s;
        // tick 500 reads the clock again.
        var tick = _lastClockCheckCounter++;
        if (tick % checkFreq == 0)
        {
            _lastClockValue = _clock.GetTimeSpan();
            _lastClockCheckCounter = 1;
            return _lastClockValue;
        }
        // Otherwise, we can simply add an extrapolated TimeSpan to the the last clock value.
        var delta = TimeSpan.FromSeconds(tick / (double)SamplingFreq);
        return _lastClockValue + delta;
    }

    public void Dispose()
    {
        if (_isDisposed) return;
        // Set before unsubscribing so callbacks already in flight return early.
        _isDisposed = true;

        _device.OnDataStream -= OnDataStreamCallback;

        _cts.Cancel();
        _channel.Writer.Complete();

        try
        {
            // Waits at most 2 seconds; on timeout disposal simply continues.
            _workerTask.Wait(TimeSpan.FromSeconds(2));
        }
        catch (AggregateException) { }

        _subject.OnCompleted();
        _subject.Dispose();
        _cts.Dispose();
        _clock?.Dispose();
    }
}
