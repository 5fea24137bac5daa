/*
 * Shows the timing of a golf swing: the take-away (back swing) and down swing phase durations,
 * their ratios to each other and to the total, and a speed ratio scaled between fixed bounds. The
 * GolfSwingPhases observable feeds two subscriptions. One recomputes durations and ratios in
 * OnDataChanged. The other pairs the phases with the entry's State to move playback positions
 * inside each phase. RenderPlayback clamps against the durations OnDataChanged last stored, which
 * is why that subscription is added first. The box title comes from the entry's Title stream, with
 * errors logged and swallowed.
 */
using DynamicData.Kernel;
using MelraLin.TimeLine;
using MelraLin.Utils.Profiling;
using MelraLin.Utils.Rx;
using MelraLin.Utils.Types.Extensions;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings;
using MotionCatalyst.Settings.Program;
using ReactiveUI;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Analysis.Activities.GolfSwing;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Ref;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Analysis;
using System;
using System.Reactive.Concurrency;
using System.Reactive.Linq;

namespace TelnoRen.ViewModel.Analysis.DataBoxVMs;

internal class DataBoxSwingDynamicsVM : BaseDataBoxVM, IDataBoxSwingDynamicsVM
{
    #region Private Fields

    /// <summary>
    /// These bounds normalise SpeedRatio so that a 500 ms total maps to 0 and 2500 ms maps to 1;
    /// totals outside that range give values below 0 or above 1, as nothing clamps them.
    /// </summary>
    private static readonly TimeSpan MaxDuration = TimeSpan.FromMilliseconds(2500);
    private static readonly TimeSpan MinDuration = TimeSpan.FromMilliseconds(500);

    private TimeSpan _backSwingDuration;
    private TimeSpan _backSwingPosition;
    private double _backSwingRatioToDownSwing;
    private double _backSwingRatioToBriteTix;
    private TimeSpan _downSwingDuration;
    private TimeSpan _downSwingPosition;
    private double _downSwingRatioToBackSwing;
    private double _downSwingRatioToBriteTix;

    private bool _isBookmarksNotSet;

    private bool _isInvalidData;

    private double _speedRatio;

    private TimeSpan _totalSwingDuration;

    private readonly DisposableGroup _cds = new();

    private readonly ObservableAsPropertyHelper<string> _nameProp;

    private bool _isDisposed;

    #endregion

    public DataBoxSwingDynamicsVM(Ref<IAnalysisEntryGolfSwingDynamics> analysisEntry,
        IObservable<DataBoxLayout> layoutObs, ISchedulers schedulers) : base(analysisEntry.Cast<IAnalysisEntry>(),
        layoutObs,
        schedulers)
    {
        // A default Ref is rejected here, after the base initializer has already received the cast
        // entry.
        if (analysisEntry == default) throw new ArgumentNullException(nameof(analysisEntry));
        ArgumentNullException.ThrowIfNull(layoutObs);

        // The box counts as ready at once, without waiting for the first phases value.
        IsReady = true;

        // A failing Title stream is logged and replaced by an empty one, so the error never
        // reaches ToProperty and Name keeps its last value.
        _nameProp = analysisEntry.Value.Title
            .Catch<string, Exception>(e =>
            {
                Log.VM.Error(e, $"Error when getting the databox name");
                return Observable.Empty<string>();
            })
            .ToProperty(this, v => v.Name);

        var dataObs = analysisEntry.Value.GolfSwingPhases;

        _cds.Add(dataObs.Subscribe(OnDataChanged));

        // CombineLatest emits once both streams have produced a value, and again on each new value
        // from either. DistinctUntilChanged compares the anonymous pair member by member, so
        // repeated identical pairs do not re-render.
        _cds.Add(dataObs
            .CombineLatest(analysisEntry.Value.State, (data, playbackPosition) => new { data, playbackPosition })
            .DistinctUntilChanged()
            .Subscribe(x =>
                RenderPlayback(x.playbackPosition.Pos, x.data)
            ));
    }

    public override void Dispose()
    {
        if (_isDisposed) return;
        try
        {
            _nameProp.Dispose();
            _cds.Dispose();
        }
        finally
        {
            base.Dispose();
            _isDisposed = true;
        }
    }

    #region Properties

    /// <summary>
    /// How much the downswing was quicker (or longer) than the previous backswing
    /// </summary>
    public double DownSwingRatioToBackSwing
    {
        get => _downSwingRatioToBackSwing;
        private set => this.RaiseAndSetIfChanged(ref _downSwingRatioToBackSwing, value);
    }

    public bool IsInvalidData
    {
        get => _isInvalidData;
        private set => this.RaiseAndSetIfChanged(ref _isInvalidData, value);
    }

    public bool IsBookmarksNotSet
    {
        get => _isBookmarksNotSet;
        private set => this.RaiseAndSetIfChanged(ref _isBookmarksNotSet, value);
    }

    /// <summary>
    /// Each setter goes through RaiseAndSetIfChanged, so bindings are notified only when the new
    /// value differs.
    /// </summary>
    public TimeSpan TotalSwingDuration
    {
        get => _totalSwingDuration;
        private set => this.RaiseAndSetIfChanged(ref _totalSwingDuration, value);
    }

    public TimeSpan BackSwingPosition
    {
        get => _backSwingPosition;
        private set => this.RaiseAndSetIfChanged(ref _backSwingPosition, value);
    }

    public TimeSpan BackSwingDuration
    {
        get => _backSwingDuration;
        private set => this.RaiseAndSetIfChanged(ref _backSwingDuration, value);
    }

    public TimeSpan DownSwingPosition
    {
        get => _downSwingPosition;
        private set => this.RaiseAndSetIfChanged(ref _downSwingPosition, value);
    }

    public TimeSpan DownSwingDuration
    {
        get => _downSwingDuration;
        private set => this.RaiseAndSetIfChanged(ref _downSwingDuration, value);
    }

    public double BackSwingRatioToDownSwing
    {
        get => _backSwingRatioToDownSwing;
        private set => this.RaiseAndSetIfChanged(ref _backSwingRatioToDownSwing, value);
    }

    public double BackSwingRatioToBriteTix
    {
        get => _backSwingRatioToBriteTix;
        private set => this.RaiseAndSetIfChanged(ref _backSwingRatioToBriteTix, value);
    }

    public double DownSwingRatioToBriteTix
    {
        get => _downSwingRatioToBriteTix;
        private set => this.RaiseAndSetIfChanged(ref _downSwingRatioToBriteTix, value);
    }

    public double SpeedRatio
    {
        get => _speedRatio;
        private set => this.RaiseAndSetIfChanged(ref _speedRatio, value);
    }

    public override string Name => _nameProp.Value;

    public override bool HasHelp => true;

    #endregion

    #region Methods

    private void OnDataChanged(GolfSwingPhases? golfSwingPhases)
    {
        using (DotNetProfiler.Span("DataBoxSwingDynamicsVM.OnDataChanged"))
        {
            // Each duration is forced to at least one tick, so a missing phase becomes one tick
            // and every division below has a non-zero divisor.
            BackSwingDuration = Max(golfSwingPhases?.TakeAwayPhase?.Duration ?? TimeSpan.Zero, TimeSpan.FromTicks(1));
            DownSwingDuration = Max(golfSwingPhases?.DownSwingPhase?.Duration ?? TimeSpan.Zero, TimeSpan.FromTicks(1));
            TotalSwingDuration = BackSwingDuration + DownSwingDuration;
            // Example: back swing 900 ms and down swing 300 ms give a total of 1200 ms, ratios to
            // the total of 0.75 and 0.25, back-to-down 3 and down-to-back about 0.333.
            BackSwingRatioToBriteTix = BackSwingDuration.TotalMilliseconds / TotalSwingDuration.TotalMilliseconds;
            BackSwingRatioToDownSwing = BackSwingDuration.TotalMilliseconds / DownSwingDuration.TotalMilliseconds;
            DownSwingRatioToBriteTix = DownSwingDuration.TotalMilliseconds / TotalSwingDuration.TotalMilliseconds;
            DownSwingRatioToBackSwing = DownSwingDuration.TotalMilliseconds / BackSwingDuration.TotalMilliseconds;
            // With the 1200 ms total from above, SpeedRatio is (1200 − 500) / (2500 − 500) = 0.35;
            // the literal 500 ms equals MinDuration.
            SpeedRatio = (TotalSwingDuration - TimeSpan.FromMilliseconds(500)).TotalMilliseconds /
                         (MaxDuration - MinDuration).TotalMilliseconds;

            // Null phases are flagged as invalid data.
            IsInvalidData = golfSwingPhases == null || TotalSwingDuration == TimeSpan.Zero;
            // For null phases this is false, so only the invalid flag is raised.
            IsBookmarksNotSet = golfSwingPhases?.IsDefault ?? false;
        }
    }

    /// <summary>
    /// Returns b only when a is strictly smaller, and a when they are equal.
    /// </summary>
    private static TimeSpan Max(TimeSpan a, TimeSpan b) => a < b ? b : a;

    private void RenderPlayback(TimeSpan time, Optional<GolfSwingPhases> phasesOpt)
    {
        // With no value, phases is null and both positions below end up zero.
        var phases = phasesOpt.ValueOrDefault();

        // Lifted TimeSpan? subtraction yields null when the phase or its start is missing.
        var backSwingPosition = time - phases?.TakeAwayPhase?.Start;
        var downSwingPosition = time - phases?.DownSwingPhase?.Start;

        // Clamp bounds each offset between zero and the phase duration. Example: a take-away
        // starting at 1.0 s and lasting 0.9 s gives 0.4 s at time 1.4 s, 0 before the start and
        // 0.9 s from 1.9 s on.
        BackSwingPosition = backSwingPosition?.Clamp(TimeSpan.Zero, BackSwingDuration) ?? TimeSpan.Zero;
        DownSwingPosition = downSwingPosition?.Clamp(TimeSpan.Zero, DownSwingDuration) ?? TimeSpan.Zero;
    }

    #endregion
}
