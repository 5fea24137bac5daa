/*
 * Builds a view model that shows the stance sample for a pressure and stance analysis, along with
 * the plate area bounds, as properties bound to the UI. The live and playback constructors each
 * combine the entry's streams with the GUI stance display mode setting. They pass the results
 * through a static selector and hand the resulting stance stream to the main constructor. That
 * constructor pairs each stance with the CoP view's area rectangle and drops values once the entry
 * or this object is disposed. It logs and swallows errors and publishes Data and Bounds on the UI
 * dispatcher.
 */
using System.Collections.ObjectModel;
using System.Reactive.Linq;
using DynamicData.Kernel;
using MelraLin.MotionCatalyst.DomainModel.Analysis.FootPrints;
using MelraLin.MotionCatalyst.DomainModel.Utils;
using MelraLin.TimeLine;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Extensions.ObservableSelect;
using MelraLin.Utils.Rx;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings.Program;
using ReactiveUI;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Analysis.Stance;
using TelnoRen.Model.Interfaces.Station;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Geometry;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.ContextMenu;
using TelnoRen.ViewModel.Interfaces.Settings.Hardware;

namespace TelnoRen.ViewModel.Analysis.DataBoxVMs;

public sealed class PhaseStanceVM : ReactiveObject, IPhaseStanceVM, IPlateLayoutEntryVM
{
    private readonly ObservableAsPropertyHelper<RectWithUnits> _boundsProp;

    private readonly ObservableAsPropertyHelper<PhaseStanceVisualData?> _dataProp;

    private bool _isDisposed;

    public PhaseStanceVM(IAnalysisEntryPressureAndStanceLive analysisEntry, GuiSettings guiSettings, ISchedulers schedulers, int zIndex = 0) : 
        this(analysisEntry, Observable.CombineLatest(analysisEntry.CurrentPhaseStance, analysisEntry.CoPView,
            guiSettings.GetReactiveProperty(v => v.PressureAndStanceStanceDetailsDisplayMode), (currentPhaseStance, copView, stanceDisplayMode) => 
                GetCurrentPhaseStanceLive(copView, stanceDisplayMode, currentPhaseStance)), schedulers, zIndex)
    {
    }

    /// <summary>
    /// Live selector: gives none when there is no CoP view or nobody stands on the plate. Both
    /// locked modes pass the entry's current phase stance through unchanged. Unlocked mode takes
    /// the stance of the newest CoP sample instead.
    /// </summary>
    public static Optional<IStanceSample> GetCurrentPhaseStanceLive(
        Optional<ICenterOfPressureView> copView, StanceDetailsDisplayMode stanceDisplayMode, Optional<IStanceSample> currentPhaseStance)
    {
        if (!copView.HasValue || !copView.Value.IsPersonStandingOnTop)
            return Optional.None<IStanceSample?>();
        
        switch (stanceDisplayMode)
        {
            case StanceDetailsDisplayMode.LockToFirstPhase:
            case StanceDetailsDisplayMode.LockToCurrentPhase:
                return currentPhaseStance;
            case StanceDetailsDisplayMode.UnlockedCurrentStance:
                return Optional.Some(copView.Value.CopSamples.LastOrDefault()?.Stance);
            default:
                // Any mode not listed above is rejected rather than shown as an empty stance.
                throw new ArgumentOutOfRangeException(nameof(stanceDisplayMode), stanceDisplayMode, null);
        }
    }
    
    public PhaseStanceVM(IAnalysisEntryPressureAndStancePlayback analysisEntry, GuiSettings guiSettings, ISchedulers schedulers,
        int zIndex = 0) : this(analysisEntry, Observable.CombineLatest(analysisEntry.PhaseStanceResults,
        analysisEntry.CoPView, analysisEntry.State, guiSettings.GetReactiveProperty(v => v.PressureAndStanceStanceDetailsDisplayMode),
        (phaseStanceResult, copView, state, stanceDisplayMode) => 
            GetCurrentPhaseStancePlayback(copView, stanceDisplayMode, phaseStanceResult, state)), schedulers, zIndex)
    {
    }


    /// <summary>
    /// Playback selector: it also needs a phase stance result, and it picks stances by the timeline
    /// position instead of the newest sample. With LockToCurrentPhase and a position that falls
    /// between phases, the phase lookup returns null and the nearest CoP sample supplies the stance
    /// instead.
    /// </summary>
    public static Optional<IStanceSample> GetCurrentPhaseStancePlayback(Optional<ICenterOfPressureView> copView,
        StanceDetailsDisplayMode stanceDisplayMode, Optional<IPhaseStanceAnalysisResult> phaseStanceResult, TimeLineState state)
    {
        if (!copView.HasValue || !copView.Value.IsPersonStandingOnTop || !phaseStanceResult.HasValue)
            return Optional.None<IStanceSample?>();

        switch (stanceDisplayMode)
        {
            case StanceDetailsDisplayMode.LockToFirstPhase:
                // Phase index 0 is the first phase, so the display stays fixed on it whatever the
                // timeline position.
                var phaseStance = phaseStanceResult.Value.GetPhaseStanceForPhase(0);
                return Optional.Some(phaseStance?.Stance);
            
            case StanceDetailsDisplayMode.LockToCurrentPhase:
                var stanceForPos = phaseStanceResult.Value.GetPhaseStanceForTime(state.Pos);
                if (null == stanceForPos)
                {
                    // Fallback for positions not covered by any phase. The samples are searched by
                    // tick count against the position's ticks.
                    var stance = copView.Value.CopSamples.BinarySearchNearestBy(v => v.Time.Ticks, state.Pos.Ticks);

                    return Optional.Some(stance.Stance);
                }
                
                return Optional.Some(stanceForPos.Value.Stance);

            case StanceDetailsDisplayMode.UnlockedCurrentStance:
                var st = copView.Value.CopSamples.BinarySearchNearestBy(v => v.Time.Ticks, state.Pos.Ticks);
                return Optional.Some(st.Stance);
            default:
                throw new ArgumentOutOfRangeException(nameof(stanceDisplayMode), stanceDisplayMode, null);
        }
    }

    /// <summary>
    /// Holds extra subscriptions that end with the view model; here only the bounds exception
    /// logger.
    /// </summary>
    private readonly DisposableGroup _cd = new();

    public ReadOnlyObservableCollection<IDelegatedMenuItem> ContextMenuItems { get; } = new([]);

    public IReadOnlyList<DeviceMenuItemVM> DeviceMenuItems { get; } = [];

    public string IdentifierText { get; } = string.Empty;

    public string Label { get; } = "Phase Stance";

    public Guid[] LayoutDeviceIds { get; set; } = [];

    public PhaseStanceVM(IAnalysisEntryPressureAndStanceBase analysis, IObservable<Optional<IStanceSample>> stanceDetailsObs,
        ISchedulers schedulers,
        int zIndex = 0)
    {
        ArgumentNullException.ThrowIfNull(schedulers);

        ZIndex = zIndex;
        
        // Emits whenever either the CoP view or the stance changes, wrapping the stance with the
        // view's area rectangle. After an error it logs and completes, so no further data arrives.
        // Replay(1) with RefCount shares one upstream subscription and gives late subscribers the
        // latest value.
        var vis = Observable
            .CombineLatest(analysis.CoPView, stanceDetailsObs,
                (copView, stance) => 
                    stance.Convert(v => new PhaseStanceVisualData(v, copView.Value.AreaRect)))
            .Select(a => !analysis.IsDisposed && !_isDisposed ? a : default)
            .WhereHasValue()
            .Catch((System.Exception e) =>
            {
                Log.VM.Error(e, "Exception when getting CoP trace visual data");

                return Observable.Empty<PhaseStanceVisualData>();
            })
            .Replay(1)
            .RefCount();


        // The disposal check is repeated here because replayed values can arrive after disposal
        // began. ToProperty raises Data changes on the UI dispatcher.
        _dataProp = vis.Where(_ => !analysis.IsDisposed && !_isDisposed).Select(a => (PhaseStanceVisualData?)a)
            .Catch((System.Exception e) =>
            {
                Log.VM.Error(e, "Exception when getting trace visual data");

                return Observable.Empty<PhaseStanceVisualData?>();
            }).ToProperty(this, vm => vm.Data, scheduler: schedulers.UiDispatcher);

        // Maps each CoP view to its area rectangle, or a default rectangle when there is none. It
        // suppresses repeats and starts with Empty, so Bounds has a value before the first view
        // arrives.
        var boundsObs = analysis.CoPView
            .Select(a => !analysis.IsDisposed && !_isDisposed ? a : default)
            .SelectOr(v => v.AreaRect, () => default(RectWithUnits))
            .DistinctUntilChanged()
            .Catch((System.Exception e) =>
            {
                Log.Model.Error(e, "Exception when getting bounds");
            
                return Observable.Empty<RectWithUnits>(RectWithUnits.Empty);
            })
            .StartWith(RectWithUnits.Empty);

        _boundsProp = boundsObs.Select(a =>!analysis.IsDisposed && !_isDisposed ? a : default).Catch((System.Exception e) =>
        {
            Log.Model.Error(e, "Exception when setting Bounds property");
            return Observable.Empty<RectWithUnits>();
        }).ToProperty(this, vm => vm.Bounds,
            scheduler: schedulers.UiDispatcher);

        // Exceptions raised by the property helper itself go to this log instead of ReactiveUI's
        // default handler.
        _cd.Add(_boundsProp.ThrownExceptions.Subscribe(e =>
            Log.Model.Error(e, "Thrown exception when getting bounds")));
    }

    /// <summary>
    /// Stays Empty until the CoP view delivers an area rectangle.
    /// </summary>
    public RectWithUnits Bounds => _boundsProp.Value;

    public int ZIndex { get; set; }

    public bool IsAssignedDeviceConnected => true;

    public PhaseStanceVisualData? Data => _dataProp.Value;

    public bool IsHighlighted { get; set; }

    public PlateSlotAssignment? SlotAssignment { get; set; }

    /// <summary>
    /// Safe to call more than once; only the first call disposes anything.
    /// </summary>
    public void Dispose()
    {
        if (_isDisposed)
            return;

        try
        {
            _boundsProp.Dispose();
            _dataProp.Dispose();
            _cd.Dispose();
        }
        finally
        {
            // Set in finally so that if an inner Dispose throws, the object still counts as
            // disposed. Later calls then return early, and the pipeline filters stop passing
            // values.
            _isDisposed = true;
        }
    }
}
