/*
 * Holds the state shared by capture sources: a reactive buffering flag, a start time read from a
 * private precision clock, and a list of problem heuristics combined into HasProblem. The
 * constructor registers six heuristics, each given this source, and binds the DynamicData list to
 * a read-only observable collection for consumers. Subclasses in this code override the buffering
 * methods and call the base versions, which set BufferingStartTime and IsBuffering.
 * UpdateProblemHeuristics is called with a trigger interval to re-evaluate every heuristic.
 * Dispose tears down the binding, the heuristics, the list and the clock in that order.
 */
using System.Collections.ObjectModel;
using MotionCatalyst.Logging;
using DynamicData;
using MelraLin.MotionCatalyst.DomainModel.Collect;
using MelraLin.Utils.Types;
using ReactiveUI;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Capture;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Time;
using static DynamicData.SourceListEditConvenienceEx;
using static MotionCatalyst.Logging.StringIfNotFormattableStringAdapter;

namespace TelnoRen.Model.Capture;

public abstract class CaptureModelSourceBase : ReactiveObject, ICaptureModelSource
{
    /// <summary>
    /// Protected so subclasses can add or remove heuristics; changes reach ProblemHeuristics
    /// through the binding made in the constructor.
    /// </summary>
    protected readonly SourceList<ICaptureModelProblemHeuristic> ProblemHeuristicsSourceList = new();
    readonly DisposableGroup _subscriptions = new();
    readonly ReadOnlyObservableCollection<ICaptureModelProblemHeuristic> _problemHeuristics;
    TimeSpan? _bufferingStartTime;
    bool _hasProblem;
    private bool _isDisposed;
    private bool _isBuffering;
    private readonly IPrecisionClock _clock;

    protected CaptureModelSourceBase(string name, ICurrentCaptureParametersModel currentCaptureParametersModel, IPrecisionClockFactory clockFactory)
    {
        // Owned by this source and disposed in Dispose.
        _clock = clockFactory.CreateClock(false);

        Name = name ?? throw new ArgumentNullException(nameof(name));

        // Each heuristic receives this before any derived constructor body has run, so subclass
        // fields are still unset at that point.
        ProblemHeuristicsSourceList.Add(new ProblemHeuristic.NoDataArrivingHeuristic(this));
        ProblemHeuristicsSourceList.Add(new ProblemHeuristic.InsufficientDataHeuristic(this, currentCaptureParametersModel));
        ProblemHeuristicsSourceList.Add(new ProblemHeuristic.NotConnectedHeuristic(this));
        ProblemHeuristicsSourceList.Add(new ProblemHeuristic.DeviceIsDriftingHeuristic(this, currentCaptureParametersModel));
        ProblemHeuristicsSourceList.Add(new ProblemHeuristic.SlowDeviceStartupHeuristic(this));
        ProblemHeuristicsSourceList.Add(new ProblemHeuristic.DataDurationShortHeuristic(this, currentCaptureParametersModel));

        // Keeping the returned subscription lets Dispose end the binding before the list itself is
        // disposed.
        _subscriptions.Add(
            ProblemHeuristicsSourceList.Connect()
                .Bind(out _problemHeuristics)
                .SubCatchLog()
        );
    }

    public virtual void Dispose()
    {
        if (_isDisposed)
            return;

        try
        {
            // The binding goes first, so the bound collection stops tracking the list before the
            // heuristics and the list are disposed.
            _subscriptions.Dispose();

            foreach (var heuristic in ProblemHeuristicsSourceList.Items)
                heuristic.Dispose();
            ProblemHeuristicsSourceList.Dispose();

            _clock.Dispose();
        }
        finally
        {
            // Set in finally, so a throw during cleanup still marks the source disposed and a
            // second call returns early.
            _isDisposed = true;
        }
    }

    public ReadOnlyObservableCollection<ICaptureModelProblemHeuristic> ProblemHeuristics => _problemHeuristics;

    public bool HasProblem
    {
        get => _hasProblem;
        protected set => this.RaiseAndSetIfChanged(ref _hasProblem, value);
    }

    public abstract DeviceType DeviceType { get; }

    public abstract IEnumerable<ITakeDataCaptureSource> CreateTakeCaptureSources(TimeInterval captureTimeInterval, TimeSpan triggerTime);

    public virtual Task StartBufferingAsync(CancellationToken ct = default)
    {
        // Read from this source's own clock; StopBufferingAsync clears it back to null.
        BufferingStartTime = _clock.GetTimeSpan();
        IsBuffering = true;
        return Task.CompletedTask;
    }

    public virtual Task StopBufferingAsync()
    {
        BufferingStartTime = null;
        IsBuffering = false;
        return Task.CompletedTask;
    }

    public string Name { get; protected set; }
    public bool IsBuffering
    {
        get => _isBuffering;
        // Unlike BufferingStartTime, the setter is public, so other code can change the flag
        // without going through the async methods.
        set => this.RaiseAndSetIfChanged(ref _isBuffering, value);
    }

    public TimeSpan? BufferingStartTime
    {
        get => _bufferingStartTime;
        protected set => this.RaiseAndSetIfChanged(ref _bufferingStartTime, value);
    }

    public void UpdateProblemHeuristics(TimeInterval triggerTimeInterval, TimeSpan triggerTime)
    {
        foreach (var heuristic in ProblemHeuristicsSourceList.Items)
            heuristic.Update(triggerTimeInterval, triggerTime);

        // Heuristics are updated before this check so it sees fresh results. A disabled source
        // never reports a problem: with one of the six heuristics detecting and IsEnabled false,
        // HasProblem becomes false.
        HasProblem = IsEnabled && ProblemHeuristicsSourceList.Items.Any(v => v.IsProblemDetected);
    }

    protected IPrecisionClock Clock => _clock;

    public abstract bool IsEnabled { get; }
}
