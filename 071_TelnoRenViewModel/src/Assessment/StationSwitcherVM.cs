/*
 * Turns the station model's observable streams into bindable properties and commands for a
 * multi-station switcher. The constructor subscribes to each model stream and moves every update
 * onto one UI scheduler. It keeps those subscriptions and the four commands in a single disposable
 * group. Station rows come from a DynamicData transform of the model's station list, and the
 * active-station subscription walks those rows to update each one. Selecting or cycling a station
 * is allowed only while the switcher is visible, no capture is running and no switch is in
 * progress. Dispose releases the group, then the property helpers, and runs its teardown at most
 * once.
 */
using System.Collections.ObjectModel;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Input;
using DynamicData;
using ReactiveUI;
using MelraLin.MotionCatalyst.DomainModel.Capture;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings.Program;
using Splat;
using TelnoRen.Model.Interfaces.Capture;
using static TelnoRen.Model.Interfaces.Platform.Loc;
using TelnoRen.Model.Interfaces.Station;
using TelnoRen.ViewModel.Interfaces.Assessment;
using TelnoRen.ViewModel.Utilities;
using TelnoRen.Utilities;

namespace TelnoRen.ViewModel.Assessment;

public sealed class StationSwitcherVM : ReactiveObject, IStationSwitcherVM, IDisposable
{
    private readonly IStationModel _stationModel;
    /// <summary>
    /// Holds every constructor subscription plus the four commands, so one Dispose stops all model
    /// updates; the property helpers are disposed separately.
    /// </summary>
    private readonly DisposableGroup _subscriptions = new();
    /// <summary>
    /// Assigned by Bind in the station pipeline, which is built before the ActiveStation
    /// subscription that iterates this collection; that order must be kept.
    /// </summary>
    private readonly ReadOnlyObservableCollection<IStationItemVM> _stations;

    private bool _isVisible;
    private string _activeStationName = "";
    private string _activePlayerName = "";
    private string _switchModeName = "";
    private bool _hasHandednessMismatch;
    private bool _isOverrideActive;
    private string _lastSwitchReason = "";

    // Drop-down + capture gating
    private bool _isDropDownOpen;
    private bool _isCapturing;

    // ── Station-switching state ──────────────────────────────────────────────

    private bool _isSwitchingStation;
    /// <summary>
    /// Starts at the same value the badge stream yields when neither override nor mismatch is set,
    /// because CombineLatest emits nothing until both inputs have produced a value.
    /// </summary>
    private string _stationModeBadge = "AUTO";
    /// <summary>
    /// Holds the enum's default until the readiness pipeline first emits while no switch is in
    /// progress.
    /// </summary>
    private StationReadiness _activeStationReadiness;

    // ── OAPH: observable ← Model (derived from SwitchStatus stream) ─────────

    private readonly ObservableAsPropertyHelper<StationSwitchStatus> _switchStatusProp;
    private readonly ObservableAsPropertyHelper<bool> _isSwitchingProp;
    private readonly ObservableAsPropertyHelper<string?> _switchErrorTextProp;
    private readonly ObservableAsPropertyHelper<bool> _showErrorProp;
    private readonly ObservableAsPropertyHelper<bool> _showAllStationsUnhealthyBannerProp;

    public StationSwitcherVM(
        IStationModel stationModel,
        ICaptureModel captureModel,
        IScheduler? uiScheduler = null)
    {
        // Both models are used throughout the constructor, so null is rejected before any
        // subscription is built.
        ArgumentNullException.ThrowIfNull(stationModel);
        ArgumentNullException.ThrowIfNull(captureModel);
        _stationModel = stationModel;
        // A caller may pass its own scheduler; otherwise every stream is observed on the
        // main-thread scheduler, so property change notifications are raised there.
        uiScheduler ??= RxSchedulers.MainThreadScheduler;

        // Live StationItemVM list.
        // .DisposeMany() — fires Dispose on removed IStationItemVM rows.
        stationModel.Stations
            .Connect()
            .Transform(s => (IStationItemVM)new StationItemVM(s, stationModel.StationStates))
            .ObserveOn(uiScheduler)
            .Bind(out _stations)
            .DisposeMany()
            .Subscribe()
            .AddTo(_subscriptions);

        // IsVisible mirrors IsMultiStationMode
        stationModel.IsMultiStationMode
            .ObserveOn(uiScheduler)
            .Subscribe(v =>
            {
                // Also feeds the drop-down gate through WhenAnyValue, so hiding the switcher
                // disables the switch and cycle commands.
                IsVisible = v;
                // SwitchMode is read from the model only when IsMultiStationMode emits; modes
                // other than Manual and Handedness show the enum name.
                SwitchModeName = stationModel.SwitchMode switch
                {
                    StationSwitchMode.Manual     => Service.GetString("Settings.Station.SwitchMode.Manual"),
                    StationSwitchMode.Handedness => Service.GetString("Settings.Station.SwitchMode.Handedness"),
                    _                            => stationModel.SwitchMode.ToString()
                };
                Log.VM.Debug($"Station switcher visible: {v}");
            })
            .AddTo(_subscriptions);

        // ActiveStationName + ActivePlayerName — driven by the model's
        // ActiveStation observable.
        stationModel.ActiveStation
            .ObserveOn(uiScheduler)
            .Subscribe(active =>
            {
                // A null active station clears both names to empty strings.
                ActiveStationName = active?.Name ?? "";
                var p = active?.ActivePlayer;
                // Trim drops the joining space when one part is empty, so first name "A" with an
                // empty last name gives "A".
                ActivePlayerName = p is null ? "" : (p.FirstName + " " + p.LastName).Trim();
                // Refresh per-row active flag and player names too.
                foreach (var item in _stations)
                {
                    // Only concrete StationItemVM rows are updated; rows of any other
                    // IStationItemVM type are left as they are.
                    if (item is StationItemVM itemVm)
                    {
                        // A null active station clears the flag on every row; otherwise a row is
                        // marked only when its StationId equals the active Id.
                        itemVm.IsActive = active != null && itemVm.StationId == active.Id;
                        // Player names on every row are refreshed on each active-station emission,
                        // not only on the row that changed.
                        itemVm.RefreshPlayerName();
                    }
                }
            })
            .AddTo(_subscriptions);

        // HasHandednessMismatch + override state + last-reason (badge inputs).
        stationModel.HasHandednessMismatch
            .ObserveOn(uiScheduler)
            .Subscribe(v => HasHandednessMismatch = v)
            .AddTo(_subscriptions);

        // A null reason is stored as an empty string, so bindings never see null.
        stationModel.LastSwitchReason
            .ObserveOn(uiScheduler)
            .Subscribe(reason => LastSwitchReason = reason ?? "")
            .AddTo(_subscriptions);

        stationModel.IsOverrideActive
            .ObserveOn(uiScheduler)
            .Subscribe(v => IsOverrideActive = v)
            .AddTo(_subscriptions);

        // Override wins over mismatch: (true, true) gives "OVERRIDE", (false, true) gives "⚠ AUTO"
        // and (false, false) gives "AUTO".
        stationModel.IsOverrideActive
            .CombineLatest(stationModel.HasHandednessMismatch, (isOverride, mismatch) =>
                isOverride ? "OVERRIDE" : mismatch ? "⚠ AUTO" : "AUTO")
            .ObserveOn(uiScheduler)
            .Subscribe(badge => StationModeBadge = badge)
            .AddTo(_subscriptions);

        // Station selection is allowed only while the switcher is visible,
        // no hit is being captured and no station switch is in progress.
        var dropDownAllowed = Observable.CombineLatest(
                this.WhenAnyValue(x => x.IsVisible),
                captureModel.CurrentState.Select(s => s == CaptureModelState.Capturing),
                stationModel.IsSwitchingStationObs,
                (visible, recording, switching) => visible && !recording && !switching)
            .ObserveOn(uiScheduler);

        // IsCapturing — reflects the singleton capture-model state.
        captureModel.CurrentState
            .Select(s => s == CaptureModelState.Capturing)
            .ObserveOn(uiScheduler)
            .Subscribe(v => IsCapturing = v)
            .AddTo(_subscriptions);

        // IsSwitchingStation — drives combo disable + "Switching…" spinner.
        stationModel.IsSwitchingStationObs
            .ObserveOn(uiScheduler)
            .Subscribe(v => IsSwitchingStation = v)
            .AddTo(_subscriptions);

        // ── OAPHs ← Model ────────────────────────────────────────────────────
        // Each stream hops onto the UI scheduler before updating the property.

        _switchStatusProp =
            stationModel.SwitchStatus.ObserveOn(uiScheduler)
                .ToProperty(this, vm => vm.SwitchStatus);

        // Each helper reads the same SwitchStatus stream and projects one field; until the first
        // status arrives, each property returns its type's default.
        _isSwitchingProp =
            stationModel.SwitchStatus
                .Select(s => s.State == StationSwitchState.Switching)
                .ObserveOn(uiScheduler)
                .ToProperty(this, vm => vm.IsSwitching);

        _switchErrorTextProp =
            stationModel.SwitchStatus
                .Select(s => s.ErrorMessage)
                .ObserveOn(uiScheduler)
                .ToProperty(this, vm => vm.SwitchErrorText);

        // True only in the Failed state; any later status hides the error again.
        _showErrorProp =
            stationModel.SwitchStatus
                .Select(s => s.State == StationSwitchState.Failed)
                .ObserveOn(uiScheduler)
                .ToProperty(this, vm => vm.ShowError);

        // Set only while the model reports AllStationsUnhealthy. Any other state hides the banner.
        _showAllStationsUnhealthyBannerProp =
            stationModel.SwitchStatus
                .Select(s => s.State == StationSwitchState.AllStationsUnhealthy)
                .ObserveOn(uiScheduler)
                .ToProperty(this, vm => vm.ShowAllStationsUnhealthyBanner);

        // ActiveStationReadiness — for the per-station readiness dot in the header.
        // Uses the active station's StationReadiness from StationStates.
        stationModel.StationStates
            .ForActiveStation()
            .Select(s => s?.Health.Readiness ?? StationReadiness.NotReady)
            .CombineLatest(stationModel.IsSwitchingStationObs, (readiness, switching) => (readiness, switching))
            .Where(x => !x.switching)
            .Select(x => x.readiness)
            .ObserveOn(uiScheduler)
            .Subscribe(r => ActiveStationReadiness = r)
            .AddTo(_subscriptions);

        // Gated by dropDownAllowed, which is true only when visible, not capturing and not
        // switching; after asking the model to activate the station it closes the drop-down.
        var switchToStationCmd = ReactiveCommand.Create<Guid>(stationId =>
        {
            stationModel.SetActiveStation(stationId);
            IsDropDownOpen = false;
        }, dropDownAllowed);

        var cycleStationCmd = ReactiveCommand.Create(() =>
        {
            // Cycling always reports Manual as the reason and uses the same gate as direct
            // selection.
            stationModel.SwitchStation(StationSwitchReason.Manual);
        }, dropDownAllowed);

        // No can-execute gate, so rotating players runs even during capture or a station switch.
        var nextPlayerCmd = ReactiveCommand.Create<Guid>(stationId =>
        {
            stationModel.RotatePlayerOnStation(stationId);
        });

        var swapPlayersCmd = ReactiveCommand.Create<Guid>(targetStationId =>
        {
            IStation? active = null;
            // One-shot synchronous read: active is set only if ActiveStation emits during
            // Subscribe; otherwise it stays null and nothing is swapped. The using disposes the
            // subscription immediately.
            using (_stationModel.ActiveStation.Take(1).Subscribe(s => active = s)) { }
            // Swapping a station with itself is skipped, as is any call when there is no active
            // station.
            if (active != null && active.Id != targetStationId)
            {
                stationModel.SwapPlayersBetweenStations(active.Id, targetStationId);
            }
        });

        // Exposed only as ICommand, so views reach the commands without the typed ReactiveCommand
        // API.
        SwitchToStationCommand = switchToStationCmd;
        CycleStationCommand    = cycleStationCmd;
        NextPlayerCommand      = nextPlayerCmd;
        SwapPlayersCommand     = swapPlayersCmd;

        // Adding the commands to the group disposes them together with the subscriptions.
        switchToStationCmd.AddTo(_subscriptions);
        cycleStationCmd.AddTo(_subscriptions);
        nextPlayerCmd.AddTo(_subscriptions);
        swapPlayersCmd.AddTo(_subscriptions);

        // A ThrownExceptions subscriber keeps ReactiveUI from sending command failures to its
        // default exception handler; here they are logged and go no further.
        Observable.Merge(
                switchToStationCmd.ThrownExceptions,
                cycleStationCmd.ThrownExceptions,
                nextPlayerCmd.ThrownExceptions,
                swapPlayersCmd.ThrownExceptions)
            .Subscribe(ex => Log.VM.Error(ex, "Station switcher command failed"))
            .AddTo(_subscriptions);
    }

    public bool IsVisible
    {
        get => _isVisible;
        // All display properties have private setters and change only through the model
        // subscriptions, each raising PropertyChanged only when the value differs.
        private set => this.RaiseAndSetIfChanged(ref _isVisible, value);
    }

    public string ActiveStationName
    {
        get => _activeStationName;
        private set => this.RaiseAndSetIfChanged(ref _activeStationName, value);
    }

    public string ActivePlayerName
    {
        get => _activePlayerName;
        private set => this.RaiseAndSetIfChanged(ref _activePlayerName, value);
    }

    public bool HasHandednessMismatch
    {
        get => _hasHandednessMismatch;
        private set => this.RaiseAndSetIfChanged(ref _hasHandednessMismatch, value);
    }

    public bool IsOverrideActive
    {
        get => _isOverrideActive;
        private set => this.RaiseAndSetIfChanged(ref _isOverrideActive, value);
    }

    public string SwitchModeName
    {
        get => _switchModeName;
        private set => this.RaiseAndSetIfChanged(ref _switchModeName, value);
    }

    public string StationModeBadge
    {
        get => _stationModeBadge;
        private set => this.RaiseAndSetIfChanged(ref _stationModeBadge, value);
    }

    public string LastSwitchReason
    {
        get => _lastSwitchReason;
        private set => this.RaiseAndSetIfChanged(ref _lastSwitchReason, value);
    }

    /// <summary>True while a hit is being recorded. Drives drop-down IsEnabled.</summary>
    [InternalState]
    public bool IsCapturing
    {
        // Mirrors the same Capturing test that the drop-down gate uses, so a view can disable the
        // combo from this property as well.
        get => _isCapturing;
        private set => this.RaiseAndSetIfChanged(ref _isCapturing, value);
    }

    public bool IsSwitchingStation
    {
        get => _isSwitchingStation;
        private set => this.RaiseAndSetIfChanged(ref _isSwitchingStation, value);
    }

    // ── OAPH backing values ──────────────────────────────────────────────────

    public StationSwitchStatus SwitchStatus => _switchStatusProp.Value;
    public bool                IsSwitching => _isSwitchingProp.Value;
    public string?             SwitchErrorText => _switchErrorTextProp.Value;
    public bool                ShowError => _showErrorProp.Value;
    /// <summary>
    /// True only while the status is AllStationsUnhealthy; any other state hides the banner.
    /// </summary>
    public bool ShowAllStationsUnhealthyBanner => _showAllStationsUnhealthyBannerProp.Value;

    /// <summary>
    /// Readiness emissions are dropped while a switch is in progress, so the dot keeps its last
    /// value during a switch; when switching ends, CombineLatest re-emits the latest readiness. A
    /// missing active station state maps to NotReady.
    /// </summary>
    public StationReadiness ActiveStationReadiness
    {
        get => _activeStationReadiness;
        private set => this.RaiseAndSetIfChanged(ref _activeStationReadiness, value);
    }

    /// <summary>
    /// The live, read-only view of the transformed station rows, updated on the UI scheduler.
    /// </summary>
    public ReadOnlyObservableCollection<IStationItemVM> Stations => _stations;
    public ICommand SwitchToStationCommand { get; }
    public ICommand CycleStationCommand    { get; }
    public ICommand NextPlayerCommand      { get; }
    public ICommand SwapPlayersCommand     { get; }

    /// <summary>
    /// Public setter so the view can open and close the drop-down; SwitchToStationCommand sets it
    /// to false after a selection.
    /// </summary>
    public bool IsDropDownOpen
    {
        get => _isDropDownOpen;
        set => this.RaiseAndSetIfChanged(ref _isDropDownOpen, value);
    }

    private bool _isDisposed;

    public void Dispose()
    {
        // A repeated Dispose call returns here and releases nothing a second time.
        if (_isDisposed) return;
        try
        {
            // The group goes first, which stops the model subscriptions and commands before the
            // property helpers are released.
            _subscriptions.Dispose();

            // Dispose OAPHs.
            _switchStatusProp.Dispose();
            _isSwitchingProp.Dispose();
            _switchErrorTextProp.Dispose();
            _showErrorProp.Dispose();
            _showAllStationsUnhealthyBannerProp.Dispose();
        }
        finally
        {
            // Set in finally so a throwing Dispose above still marks the instance disposed, and a
            // later call will not retry the teardown.
            _isDisposed = true;
        }
    }
}
