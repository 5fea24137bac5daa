/*
 * Exposes the station settings as bindable properties and commands. It mirrors the station model's
 * license, multi-station mode, station list and sensor plate participation onto the main-thread
 * scheduler. It joins the selected-tab stream with station states, the station list and the active
 * sensor plate layout to derive the single-station status text and the sensor plate card's version
 * name and summary. User edits to configuration, switch mode and participation, and the add,
 * remove and manage commands, are written back through the station model. Every subscription and
 * command lives until Dispose.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Windows.Input;
using DynamicData;
using GalaSoft.MvvmLight.Messaging;
using MelraLin.Collect.Core;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings.Program;
using ReactiveUI;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analysis.SensorPlate;
using TelnoRen.Model.Interfaces.Messages;
using TelnoRen.Model.Interfaces.Platform;
using TelnoRen.Model.Interfaces.Station;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Interfaces.Settings.Hardware;

namespace TelnoRen.ViewModel.Settings.Hardware
{
    /// <summary>
    /// Owns all its Rx subscriptions and commands, so it must be disposed to stop listening to the
    /// injected model and observables.
    /// </summary>
    public sealed class StationManagementVM : ReactiveObject, IStationManagementVM, IDisposable
    {
        private readonly IStationModel _stationModel;
        /// <summary>
        /// Collects every subscription made in the constructor; Dispose releases them after the
        /// commands.
        /// </summary>
        private readonly DisposableGroup _subscriptions = new DisposableGroup();

        private bool _isMultiStationLicensed;
        private bool _isMultiStationEnabled;
        private bool _isMultiStationUserEnabled;
        private StationSwitchMode _switchMode;
        private StationConfiguration _configuration;
        private bool _isDualHandednessMode;
        private int _stationCount;
        /// <summary>
        /// Starts true to agree with IsMultiStationEnabled being false before the model's first
        /// emission.
        /// </summary>
        private bool _isSingleStationMode = true;
        private string _singleStationStatusText = string.Empty;
        private bool _showLayoutPanel;

        /// <summary>
        /// Enabled until SensorPlateParticipation first emits, and the toggle command reads this
        /// field to choose the opposite value.
        /// </summary>
        private bool _isSensorPlateParticipationEnabled = true;
        private bool _isSensorPlateParticipationDisabled;

        private string _sensorPlateVersionName = string.Empty;
        private string _physicalDeviceSummary = string.Empty;
        private bool _isSensorPlateCardExpanded = true;

        private readonly ReactiveCommand<Unit, Unit> _addStationCommand;
        private readonly ReactiveCommand<Unit, Unit> _removeStationCommand;
        private readonly ReactiveCommand<Unit, Unit> _manageStationsCommand;
        private readonly ReactiveCommand<Unit, Unit> _toggleLayoutPanelCommand;
        private readonly ReactiveCommand<Unit, Unit> _toggleSensorPlateParticipationCommand;

        /// <summary>
        /// Caches the most recent tab so the remove command can read it synchronously at execution
        /// time.
        /// </summary>
        private IStationTabVM? _selectedStationTabLatest;

        private bool _isDisposed;

        public StationManagementVM(
            IStationModel stationModel,
            IDeviceLayoutModel deviceLayoutModel,
            IActiveSensorPlateLayoutModel activeSensorPlateLayoutModel,
            IObservable<IStationTabVM?> selectedStationTab,
            IObservable<bool> hasActiveStationDevices)
        {
            ArgumentNullException.ThrowIfNull(stationModel);
            ArgumentNullException.ThrowIfNull(deviceLayoutModel);
            ArgumentNullException.ThrowIfNull(activeSensorPlateLayoutModel);
            ArgumentNullException.ThrowIfNull(selectedStationTab);
            ArgumentNullException.ThrowIfNull(hasActiveStationDevices);

            _stationModel = stationModel;

            selectedStationTab
                .Subscribe(tab => _selectedStationTabLatest = tab)
                .AddTo(_subscriptions);

            // These are read once; afterwards they change only through this class's own setters,
            // not from model notifications.
            _switchMode = stationModel.SwitchMode;
            _isMultiStationUserEnabled = stationModel.IsMultiStationUserEnabled;
            _configuration = stationModel.Configuration;
            _isDualHandednessMode = _configuration == StationConfiguration.DualHandedness;

            // Model-driven writes are marshalled here so property-change notifications are raised
            // on the UI thread.
            var scheduler = RxSchedulers.MainThreadScheduler;

            stationModel.IsMultiStationLicensed
                .ObserveOn(scheduler)
                .Subscribe(v =>
                {
                    IsMultiStationLicensed = v;
                    Log.VM.Trace($"Multi-station licensed: {v}");
                })
                .AddTo(_subscriptions);

            stationModel.IsMultiStationMode
                .ObserveOn(scheduler)
                .Subscribe(v =>
                {
                    IsMultiStationEnabled = v;
                    Log.VM.Trace($"Multi-station enabled: {v}");
                })
                .AddTo(_subscriptions);

            // ToCollection re-emits the whole collection on every change, but only its size is
            // kept.
            stationModel.Stations.Connect()
                .ToCollection()
                .ObserveOn(scheduler)
                .Subscribe(stations =>
                {
                    StationCount = stations.Count;
                })
                .AddTo(_subscriptions);

            // No ObserveOn is needed because IsMultiStationEnabled is only set from the
            // scheduler-bound subscription above.
            this.WhenAnyValue(x => x.IsMultiStationEnabled)
                .Subscribe(multiEnabled => IsSingleStationMode = !multiEnabled)
                .AddTo(_subscriptions);

            // Selected tab's station's health drives the single-station hint.
            var selectedStationId = selectedStationTab.Select(tab => tab?.StationId);
            // CombineLatest emits only after both sources have emitted once. A null tab or an id
            // with no matching state yields null, which maps to the "no devices" text.
            var tabState = selectedStationId.CombineLatest(
                stationModel.StationStates,
                (id, states) => id.HasValue ? FindState(states, id.Value) : null);

            // DistinctUntilChanged runs before ObserveOn, so unchanged text is never scheduled
            // onto the UI thread.
            tabState
                .Select(state => state is not null ? state.Health.ToSingleStationStatusText() : Loc.Service.GetString("Status.Station.NoDevices"))
                .DistinctUntilChanged()
                .ObserveOn(scheduler)
                .Subscribe(text => SingleStationStatusText = text)
                .AddTo(_subscriptions);

            // Sensor plate card: selected station's bound version + summary.
            var selectedStationLive = selectedStationTab
                .CombineLatest(
                    stationModel.Stations.Connect().ToCollection().StartWith(Array.Empty<IReadOnlyCollection<IStation>>()),
                    (tab, _) => tab is null ? null : stationModel.Stations.Items.FirstOrDefault(s => s.Id == tab.StationId))
                .CombineLatest(
                    activeSensorPlateLayoutModel.SensorPlateVersionWithLayoutLive.Select(_ => Unit.Default).StartWith(Unit.Default),
                    (station, _) => station);

            // The station is re-resolved whenever the tab, the station list or the active layout
            // emits. The StartWith values let CombineLatest fire before the first list change or
            // layout emission. The station is looked up in Stations.Items rather than the emitted
            // collection, so it reflects the current items.
            var versionWithLayout = selectedStationLive
                .Select(station => station is null
                    ? null
                    : deviceLayoutModel.GetVersionWithLayoutForStation(station, null));

            // Each subscription to versionWithLayout builds its own chain, so the layout lookup
            // runs once per subscriber for each emission. The name is empty when there is no
            // station, no version-with-layout or no version.
            versionWithLayout
                .Select(vwl => vwl?.Version?.Name ?? string.Empty)
                .DistinctUntilChanged()
                .ObserveOn(scheduler)
                .Subscribe(name => SensorPlateVersionName = name)
                .AddTo(_subscriptions);

            versionWithLayout
                .Select(vwl => DeviceDisplayNameFormatter.GetCompositionSummary(vwl?.Version))
                .DistinctUntilChanged()
                .ObserveOn(scheduler)
                .Subscribe(summary => PhysicalDeviceSummary = summary)
                .AddTo(_subscriptions);

            stationModel.SensorPlateParticipation
                .ObserveOn(scheduler)
                .Subscribe(p =>
                {
                    // Two separate flags, so any participation value other than Enabled or
                    // Disabled leaves both false.
                    IsSensorPlateParticipationEnabled = p == SensorPlateParticipation.Enabled;
                    IsSensorPlateParticipationDisabled = p == SensorPlateParticipation.Disabled;
                })
                .AddTo(_subscriptions);

            // One predicate gates both add and remove, so both are disabled while in dual
            // handedness mode.
            var canAdd = this.WhenAnyValue(x => x.IsDualHandednessMode, isDual => !isDual);

            _addStationCommand = ReactiveCommand.Create(() => { stationModel.AddStation(); }, canAdd);
            _removeStationCommand = ReactiveCommand.Create(() =>
            {
                // Uses the cached tab; with no selected tab the command does nothing.
                var tab = _selectedStationTabLatest;
                if (tab is not null)
                    stationModel.RemoveStation(tab.StationId);
            }, canAdd);
            _manageStationsCommand = ReactiveCommand.Create(ExecuteManageStations);
            _toggleLayoutPanelCommand = ReactiveCommand.Create(() => { ShowLayoutPanel = !ShowLayoutPanel; });
            _toggleSensorPlateParticipationCommand = ReactiveCommand.Create(() =>
            {
                // Only the model is told; both participation flags change later, when
                // SensorPlateParticipation emits the new value.
                var target = _isSensorPlateParticipationEnabled
                    ? SensorPlateParticipation.Disabled
                    : SensorPlateParticipation.Enabled;
                _stationModel.SetSensorPlateParticipation(target);
            });

            // Routes every command failure to one logger, so an exception is logged instead of
            // reaching ReactiveUI's default exception handler.
            Observable.Merge(
                    _addStationCommand.ThrownExceptions,
                    _removeStationCommand.ThrownExceptions,
                    _manageStationsCommand.ThrownExceptions,
                    _toggleLayoutPanelCommand.ThrownExceptions,
                    _toggleSensorPlateParticipationCommand.ThrownExceptions)
                .Subscribe(ex => Log.VM.Error(ex, "Station management command failed"))
                .AddTo(_subscriptions);
        }

        public bool IsMultiStationLicensed
        {
            get => _isMultiStationLicensed;
            private set => this.RaiseAndSetIfChanged(ref _isMultiStationLicensed, value);
        }

        public bool IsMultiStationEnabled
        {
            get => _isMultiStationEnabled;
            private set => this.RaiseAndSetIfChanged(ref _isMultiStationEnabled, value);
        }

        public bool IsMultiStationUserEnabled
        {
            get => _isMultiStationUserEnabled;
            // The change reaches the model only through the Configuration it selects: on picks
            // DualHandedness, off picks SingleStation.
            set
            {
                if (_isMultiStationUserEnabled == value) return;
                this.RaiseAndSetIfChanged(ref _isMultiStationUserEnabled, value);

                if (value)
                {
                    // Turning on the toggle → immediately apply DualHandedness
                    Configuration = StationConfiguration.DualHandedness;
                }
                else
                {
                    Configuration = StationConfiguration.SingleStation;
                }
            }
        }

        public StationConfiguration Configuration
        {
            get => _configuration;
            set
            {
                // Re-selecting the current configuration returns early and does not re-apply it to
                // the model.
                if (_configuration == value) return;

                // The model is updated first, so if ApplyConfiguration throws, the field and the
                // dependent flags keep their old values.
                _stationModel.ApplyConfiguration(value);

                this.RaiseAndSetIfChanged(ref _configuration, value);
                IsDualHandednessMode = value == StationConfiguration.DualHandedness;
                // Applying a configuration may change the model's switch mode, so it is re-read.
                // When it differs from the cached value, the setter also passes it back through
                // SetSwitchMode.
                SwitchMode = _stationModel.SwitchMode;
            }
        }

        public bool IsDualHandednessMode
        {
            get => _isDualHandednessMode;
            private set => this.RaiseAndSetIfChanged(ref _isDualHandednessMode, value);
        }

        public StationSwitchMode SwitchMode
        {
            get => _switchMode;
            set
            {
                // Unlike Configuration, the local value is raised before the model call, so a
                // throwing SetSwitchMode leaves the view model already changed.
                if (_switchMode == value) return;
                this.RaiseAndSetIfChanged(ref _switchMode, value);
                _stationModel.SetSwitchMode(value);
            }
        }

        public int StationCount
        {
            get => _stationCount;
            private set => this.RaiseAndSetIfChanged(ref _stationCount, value);
        }

        public bool IsSingleStationMode
        {
            get => _isSingleStationMode;
            private set => this.RaiseAndSetIfChanged(ref _isSingleStationMode, value);
        }

        public string SingleStationStatusText
        {
            get => _singleStationStatusText;
            private set => this.RaiseAndSetIfChanged(ref _singleStationStatusText, value);
        }

        public ICommand AddStationCommand => _addStationCommand;
        public ICommand RemoveStationCommand => _removeStationCommand;
        public ICommand ManageStationsCommand => _manageStationsCommand;

        public bool ShowLayoutPanel
        {
            get => _showLayoutPanel;
            // Public so the view can bind two-way; the toggle command just inverts it.
            set => this.RaiseAndSetIfChanged(ref _showLayoutPanel, value);
        }

        public ICommand ToggleLayoutPanelCommand => _toggleLayoutPanelCommand;

        public bool IsSensorPlateParticipationEnabled
        {
            get => _isSensorPlateParticipationEnabled;
            private set => this.RaiseAndSetIfChanged(ref _isSensorPlateParticipationEnabled, value);
        }

        public bool IsSensorPlateParticipationDisabled
        {
            get => _isSensorPlateParticipationDisabled;
            private set => this.RaiseAndSetIfChanged(ref _isSensorPlateParticipationDisabled, value);
        }

        public ICommand ToggleSensorPlateParticipationCommand => _toggleSensorPlateParticipationCommand;

        public string SensorPlateVersionName
        {
            get => _sensorPlateVersionName;
            private set => this.RaiseAndSetIfChanged(ref _sensorPlateVersionName, value);
        }

        public string PhysicalDeviceSummary
        {
            get => _physicalDeviceSummary;
            private set => this.RaiseAndSetIfChanged(ref _physicalDeviceSummary, value);
        }

        public bool IsSensorPlateCardExpanded
        {
            get => _isSensorPlateCardExpanded;
            set => this.RaiseAndSetIfChanged(ref _isSensorPlateCardExpanded, value);
        }

        /// <summary>
        /// Linear scan returning the first state with a matching id, or null when none matches.
        /// </summary>
        private static StationState? FindState(ImmutableArray<StationState> states, Guid stationId)
        {
            foreach (var state in states)
            {
                if (state.StationId == stationId)
                    return state;
            }

            return default;
        }

        private void ExecuteManageStations()
        {
            // In dual handedness, returning to single station needs confirmation; otherwise the
            // switch to dual handedness happens immediately.
            if (IsDualHandednessMode)
            {
                // The callback runs when the dialog answers. Only Yes changes the configuration;
                // any other result leaves it as is.
                var action = new NotificationMessageAction<MessageBoxResult>(string.Empty, result =>
                {
                    if (result == MessageBoxResult.Yes)
                        Configuration = StationConfiguration.SingleStation;
                });

                Messenger.Default.Send(new TelnoRenQuestionDialogMessage(
                    Loc.Service.GetString("Settings.Station.RemoveStation"),
                    Loc.Service.GetString("Settings.Station.RemoveStation.Confirm"),
                    MessageBoxButton.YesNo,
                    action));
            }
            else
            {
                Configuration = StationConfiguration.DualHandedness;
            }
        }

        public void Dispose()
        {
            // Repeated calls do nothing. The finally block marks the instance disposed even if a
            // dispose throws, so a later call will not retry.
            if (_isDisposed) return;
            try
            {
                // Commands are disposed before the subscriptions that log their ThrownExceptions.
                _addStationCommand.Dispose();
                _removeStationCommand.Dispose();
                _manageStationsCommand.Dispose();
                _toggleLayoutPanelCommand.Dispose();
                _toggleSensorPlateParticipationCommand.Dispose();

                _subscriptions.Dispose();
            }
            finally
            {
                _isDisposed = true;
            }
        }
    }
}
