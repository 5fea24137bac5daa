/*
 * Replays a data source's recorded samples as if they were streaming live, using a looping emitter
 * driven by a precision clock. Start creates a clock, estimates the sample period from the first
 * samples, builds the emitter, and returns a handle that ends measuring. Data-source updates that
 * arrive while measuring rebuild the emitter on the same active clock. Read delegates to whichever
 * emitter is current. Dispose releases the timer, subscriptions and timeline group once.
 */
using MelraLin.MotionCatalyst.DomainModel.Types;
using MelraLin.TimeLine;
using MelraLin.Utils.Types.Extensions;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Time;
using System.IO;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using MelraLin.Collect.Core.Helpers;

namespace MelraLin.Collect.Core;

public abstract class StreamerDataDriven<T> : IDisposable where T : ITimeSample<T>
{
	protected readonly DataSource<T> _dataSource;

    private readonly DisposableGroup _cds = new();
    private readonly TimeLineGroup _timeLineGroup = new("");
    private readonly IPrecisionClockFactory _clockFactory;
    private readonly IPrecisionTimerObs _precisionTimer;
    private bool _isDisposed;
    /// <summary>
    /// Volatile so that an emitter or clock replaced on an update thread is seen by threads calling
    /// Read or UpdateDataSource.
    /// </summary>
    private volatile LoopingSamplesEmitter<T>? _loopingSamplesEmitter;
    private volatile IPrecisionClock? _activeClock;

    protected StreamerDataDriven(
        DataSource<T> dataSource,
        IPrecisionClockFactory clockFactory,
        IPrecisionTimerFactory timerFactory)
    {
        ArgumentNullException.ThrowIfNull(timerFactory);

        _dataSource = dataSource ?? throw new ArgumentNullException(nameof(dataSource));
        _clockFactory = clockFactory ?? throw new ArgumentNullException(nameof(clockFactory));

        _timeLineGroup.Add(dataSource.TimeLine);
        _precisionTimer = timerFactory.Create(50.ms());
    }

    /// <summary>
    /// Requires a prior Start, since the emitter field is null until then.
    /// </summary>
    public IReadOnlyList<T> Read() => _loopingSamplesEmitter!.Read();

    public IDisposable Start()
    {
		if (_dataSource == null)
			throw new InvalidOperationException("No data source set yet.");

        var newClock = _clockFactory.CreateClock(true);
        // Averages Time of at most the first five samples; an empty list makes Average
        // throw. Example: 0, 10, 20, 30, 40 ms gives 20 ms.
        TimeSpan averageStreamingTime = TimeSpan.FromSeconds(_dataSource.Samples.Take(5).Select(x => x.Time.TotalSeconds).ToList().Average());

        if (averageStreamingTime <= TimeSpan.Zero)
            throw new InvalidDataException("Unable to determine average time period of samples.");

        // Assigned only after the period check passes, so a Start that throws leaves no active
        // clock.
        _activeClock = newClock;
        _loopingSamplesEmitter = new LoopingSamplesEmitter<T>(_dataSource.Samples.ToList(), newClock, averageStreamingTime, SharedReferenceTime);

        Measuring = true;
        // Stopping clears the flag and the clock so later updates are ignored, but keeps the last
        // emitter readable.
        return new DisposableGroup(Disposable.Create(() =>
        {
            Measuring = false;
            _activeClock = null;
        }), newClock);
    }

    /// <summary>
    /// The subscription lives in _cds and ends when Dispose runs.
    /// </summary>
    public void SubscribeToDataSourceUpdates(IObservable<DataSource<T>> updates) =>
        updates.Subscribe(UpdateDataSource).AddTo(_cds);

    private void UpdateDataSource(DataSource<T> newSource)
    {
        // Takes a local copy so a stop that runs after the check cannot hand a null clock to the
        // new emitter.
        IPrecisionClock? clock = _activeClock;
        if (!Measuring || clock == null)
            return;

        TimeSpan averageStreamingTime = TimeSpan.FromSeconds(newSource.Samples.Take(5).Select(x => x.Time.TotalSeconds).ToList().Average());

        // Unlike Start, an unusable period here keeps the previous emitter instead of throwing.
        if (averageStreamingTime <= TimeSpan.Zero)
            return;

        // Reuses the running clock, so the replacement continues on the same time base.
        _loopingSamplesEmitter = new LoopingSamplesEmitter<T>(newSource.Samples.ToList(), clock, averageStreamingTime, SharedReferenceTime);
    }

    public bool Measuring { get; private set; }

    /// <summary>
    /// When set before calling Start(), the emitter uses this absolute time
    /// as its clock reference, ensuring all streamers stay time-synced.
    /// </summary>
    public TimeSpan? SharedReferenceTime { get; set; }

    public virtual void Dispose()
    {
        // Repeated calls do nothing, and the finally block marks the object disposed even if a
        // release throws.
        if (_isDisposed) return;

        try
        {
            _precisionTimer.Dispose();
            _cds.Dispose();
            _timeLineGroup.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }
}
