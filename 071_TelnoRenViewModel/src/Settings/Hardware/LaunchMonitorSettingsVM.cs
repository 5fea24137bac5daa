/*
 * Presents the launch-monitor part of the hardware settings to the UI. It turns the device model's
 * live device list into a sorted, bound collection of entry view models, tracks which entry is
 * selected, and reads and writes the launch-monitor fields of the hardware settings. The
 * constructor wires all of it: the search command, settings streams that re-raise change
 * notifications, license-feature streams that feed each entry a support check and drive the
 * visibility flags, and a rule that turns the launch monitor off when its options are hidden. When
 * devices arrive, the stored selection is restored, and choosing a device saves its identifier and
 * moves the checked mark. Subscriptions and property helpers are collected so that Dispose can
 * release them in one call.
 */
using DynamicData;
using DynamicData.Binding;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings;
using MotionCatalyst.Settings.Hardware;
using ReactiveUI;
using Splat;
using MelraLin.Collect.Core.LaunchMonitor;
using MelraLin.DomainModel.Collect.LaunchMonitor;
using MelraLin.Utils.Rx;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Platform;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Settings.Hardware;
using System;
using System.Collections.ObjectModel;
using System.Linq.Expressions;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Input;
using ILaunchMonitorSettingsEntryVM = TelnoRen.ViewModel.Interfaces.Settings.Hardware.ILaunchMonitorSettingsEntryVM;

namespace TelnoRen.ViewModel.Settings.Hardware
{
    /// <summary>
    /// View model behind the launch-monitor settings page; most properties read straight from the
    /// HardwareSettings object, so the settings hold the values and this class holds no copies.
    /// </summary>
    public sealed class LaunchMonitorSettingsVM : ReactiveObject, ILaunchMonitorSettingsVM, IEnableLogger
    {
        /// <summary>
        /// The devices we show
        /// </summary>
        private readonly ReadOnlyObservableCollection<ILaunchMonitorSettingsEntryVM> _devices;

        /// <summary>
        /// OAPH for LicenseLaunchMonitorEnabled property
        /// </summary>
        private readonly ObservableAsPropertyHelper<bool> _licenseLaunchMonitorEnabled;

        /// <summary>
        /// Product model
        /// </summary>
        private readonly ILicensedProductModel _productModel;

        /// <summary>
        /// The settings file for hardware
        /// </summary>
        private readonly HardwareSettings _settings;

        /// <summary>
        /// Follows the AreSupported license stream; errors are logged and end the stream, so the
        /// property keeps its last value, which starts as false.
        /// </summary>
        private readonly ObservableAsPropertyHelper<bool> _showLaunchMonitorOptions;

        private readonly SourceList<ILaunchMonitorSettingsEntryVM> _launchMonitorsSource = new SourceList<ILaunchMonitorSettingsEntryVM>();

        /// <summary>
        /// Collects the constructor's subscriptions and helpers so Dispose can end them together.
        /// </summary>
        private readonly DisposableGroup _subscriptions = new DisposableGroup();

        /// <summary>
        /// Set in Dispose so that repeated calls return early.
        /// </summary>
        private bool _isDisposed;

        /// <summary>
        /// Derived from Warning by its setter and never set on its own.
        /// </summary>
        private bool _showWarning;

        private string _warning;

        private readonly ICommand _searchCommand;

        /// <summary>
        /// The entry the SelectedDevice setter last marked checked; null until a device is chosen
        /// or restored.
        /// </summary>
        private ILaunchMonitorSettingsEntryVM? _selectedDevice;

        /// <summary>
        /// Mirrors the connectivity model's IsSearching stream; the search command reads it through
        /// IsSearching.
        /// </summary>
        private readonly ObservableAsPropertyHelper<bool> _isSearchingProp;

        /// <summary>
        /// Initializes a new instance of the <see cref="LaunchMonitorSettingsVM"/> class.
        /// </summary>
        public LaunchMonitorSettingsVM(
            HardwareSettings settings,
            ILaunchMonitorDevicesModel launchMonitorDevicesModel,
            ILaunchMonitorDeviceConnectivityModel launchMonitorDeviceConnectivityModel,
            ILicensedProductModel productModel,
            ISchedulers schedulers,
            IToastVM toastVM)
        {
            ArgumentNullException.ThrowIfNull(schedulers);
            ArgumentNullException.ThrowIfNull(toastVM);

            _productModel = productModel ?? throw new ArgumentNullException(nameof(productModel));
            _settings = settings ?? throw new ArgumentNullException(nameof(settings));

            // ToProperty subscribes at once, so IsSearching is current before the search command
            // can first run.
            _isSearchingProp = launchMonitorDeviceConnectivityModel.IsSearching
                .ToProperty(this, v => v.IsSearching);

            // Starts empty so ShowWarning begins as false and Warning is never null.
            _warning = string.Empty;

            // Failures inside the task are caught and logged, so an exception from a search never
            // reaches the command's own error stream.
            _searchCommand = ReactiveCommand.CreateFromTask(
                async () =>
                {
                    try
                    {
                        // Returns without starting a second search while the connectivity model
                        // still reports one running.
                        if (IsSearching)
                        {
                            return;
                        }

                        await launchMonitorDeviceConnectivityModel.Search();
                    }
                    catch (Exception e)
                    {
                        Log.VM.Error(e, $"Failed while updating/searching for launch monitors");
                    }
                });

            IsLaunchMonitorEnabled = settings.LaunchMonitor.IsEnabled;

            // Keeps the view in step when the settings change elsewhere: the setters would see the
            // stored value already and return early, so the change is raised here directly.
            // DistinctUntilChanged drops repeats of the same value.
            settings
                .GetReactiveProperty(v => v.LaunchMonitor.IsEnabled)
                .DistinctUntilChanged()
                .Subscribe(_ => this.RaisePropertyChanged(nameof(IsLaunchMonitorEnabled)))
                .AddTo(_subscriptions);

            // Same as the IsEnabled stream above, for the use-as-trigger checkbox.
            settings
                .GetReactiveProperty(v => v.LaunchMonitor.UseAsTrigger)
                .DistinctUntilChanged()
                .Subscribe(_ => this.RaisePropertyChanged(nameof(IsUseAsTriggerChecked)))
                .AddTo(_subscriptions);

            // A combined observable that determines if a particular launch monitor type is available
            // or not. Will be updated whenever any of the relevant licensed features change.
            IObservable<Func<LaunchMonitorTypeEnum, bool>> isLaunchMonitorTypeAllowedFuncObs = productModel
                .Features
                .LaunchMonitors
                .IsGaldaRioSupported
                .CombineLatest(productModel.Features.LaunchMonitors.IsForesightSupported,
                    productModel.Features.LaunchMonitors.IsSkyTrakSupported,
                    productModel.Features.LaunchMonitors.IsTrackManSupported,
                    productModel.Features.LaunchMonitors.IsTruGolfE6Supported,
                    productModel.Features.LaunchMonitors.IsBriteTixKitSupported,
                    productModel.Features.LaunchMonitors.AreSupported)
                .Select(_ => new Func<LaunchMonitorTypeEnum, bool>(IsSupported));

            // Orders entries by their Name, so Devices is listed by name rather than in arrival
            // order.
            var comparer = new ValueComparer<ILaunchMonitorSettingsEntryVM>(v => v.Name);

            // Device pipeline: each device becomes an entry view model that gets the support-check
            // stream, and the changes move to the UI dispatcher so that toasts, sorting, binding
            // and selection all run there. Passing invokeOnUnsubscribe true makes the removal
            // handler also run for each remaining entry when this subscription is disposed. The
            // second OnItemAdded comes after Bind, so an entry is already in Devices when it gets
            // selected.
            _subscriptions.Add(
                launchMonitorDevicesModel.Devices
                    .Connect()
                    .Transform(v => (ILaunchMonitorSettingsEntryVM)new LaunchMonitorSettingsEntryVM(v, isLaunchMonitorTypeAllowedFuncObs),
                        false)
                    .ObserveOn(schedulers.UiDispatcher)
                    .OnItemRemoved(
                        v =>
                        {
                            try
                            {
                                // Shows the device's Name through the localized "Removed" toast
                                // text.
                                toastVM.ShowToast(Loc.Service.GetFormattedString("Toast.LaunchMonitor.Removed", v.Name));

                                // In this situation we need to uncheck the device since the system will no longer
                                // show it.
                                if (SelectedDevice?.Identifier is not null &&
                                    v.Identifier is not null &&
                                    SelectedDevice.Identifier.Equals(v.Identifier))
                                {
                                    // Only the checked mark is cleared; SelectedDevice still
                                    // refers to the removed entry.
                                    SelectedDevice.IsChecked = false;
                                }
                            }
                            catch (Exception e)
                            {
                                Log.VM.Warn(e, $"Error during device removal notification");
                            }
                        },
                        invokeOnUnsubscribe: true)
                    .OnItemAdded(
                        v => toastVM.ShowToast(Loc.Service.GetFormattedString("Toast.LaunchMonitor.Found", v.Name)))
                    .Sort(comparer)
                    .Bind(out _devices)
                    .OnItemAdded(v =>
                    {
                        // With no stored LaunchMonitorIdentifier, any added device whose Type
                        // matches the stored LaunchMonitorType is selected, so the last matching
                        // device to arrive wins; otherwise a device is selected only if its
                        // Identifier equals the stored LaunchMonitor value.
                        if (string.IsNullOrEmpty(_settings.LaunchMonitor.LaunchMonitorIdentifier) &&
                            _settings.LaunchMonitor.LaunchMonitorType == v.Type)
                        {
                            SelectedDevice = v;
                        }
                        else
                        {
                            if (v.Identifier.Equals(_settings.LaunchMonitor.LaunchMonitor))
                            {
                                SelectedDevice = v;
                            }
                        }
                    })
                    .SubCatchLog());

            // Exposes the license flag on its own, without the Catch used for
            // ShowLaunchMonitorOptions below.
            _licenseLaunchMonitorEnabled = productModel.Features.LaunchMonitors.AreSupported
                .ToProperty(this, vm => vm.LicenseLaunchMonitorEnabled)
                .AddTo(_subscriptions);

            // Catch turns an error into an empty stream, so an error in the license stream is
            // logged and stops further updates instead of breaking the view model.
            _showLaunchMonitorOptions = productModel.Features.LaunchMonitors.AreSupported
                .Catch((Exception e) =>
                {
                    Log.VM.Error(e, $"Error when determining whether to show the launch monitor options or not");
                    return Observable.Empty<bool>();
                })
                .ToProperty(this, vm => vm.ShowLaunchMonitorOptions)
                .AddTo(_subscriptions);

            // Since we rely on the user to be able to turn on the launch monitor, we must disable it if the feature
            // is no longer supported.
            // We do not do the other way around. That is, we don't automatically enable it if the feature is
            // supported, because potentially more effort is expended on launch monitor support than others, and we
            // should not have users depend on that.
            _subscriptions.Add(
                this
                    .WhenAnyValue(vm => vm.ShowLaunchMonitorOptions)
                    .Subscribe((lm) =>
                    {
                        // WhenAnyValue emits the current value when it subscribes, so if
                        // ShowLaunchMonitorOptions is false at that moment, the launch monitor is
                        // switched off straight away, and it is switched off again each time the
                        // options become hidden.
                        if (!lm)
                        {
                            IsLaunchMonitorEnabled = false;
                        }
                    }));
        }

        /// <summary>
        /// True while the connectivity model reports a device search in progress.
        /// </summary>
        public bool IsSearching => _isSearchingProp.Value;

        /// <summary>
        /// Reads the stored flag directly; the setter saves through UpdateAndSaveIfNeeded and
        /// raises a change only when that call reports an update.
        /// </summary>
        public bool IsLaunchMonitorEnabled
        {
            get => _settings.LaunchMonitor.IsEnabled;

            set
            {
                if (!_settings.UpdateAndSaveIfNeeded(v => v.LaunchMonitor.IsEnabled, value))
                {
                    return;
                }

                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Compares with the stored value first, then saves and raises the change.
        /// </summary>
        public bool IsUseAsTriggerChecked
        {
            get => _settings.LaunchMonitor.UseAsTrigger;

            set
            {
                if (IsUseAsTriggerChecked == value)
                {
                    return;
                }

                _settings.UpdateAndSaveIfNeeded(v => v.LaunchMonitor.UseAsTrigger, value);
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// When BriteTix Kit is the active device, we want to configure all kinds of parameters from the UI
        /// </summary>
        public bool ShowBriteTixKitConfiguration => SelectedDevice?.Type == LaunchMonitorTypeEnum.BriteTixKit;

        /// <summary>
        /// Like the other kit settings below, the value lives in the settings object;
        /// SelectedDevice re-raises these properties when a kit becomes the selection, so the view
        /// shows what is stored.
        /// </summary>
        public BriteTixKitLocationSetting BriteTixKitLocation
        {
            get => _settings.LaunchMonitor.BriteTixKit.Location;

            set
            {
                if (!_settings.UpdateAndSaveIfNeeded(v => v.LaunchMonitor.BriteTixKit.Location, value))
                {
                    return;
                }

                this.RaisePropertyChanged();
            }
        }

        public bool BriteTixKitNormalizationEnabled
        {
            get => _settings.LaunchMonitor.BriteTixKit.NormalizationEnabled;

            set
            {
                if (!_settings.UpdateAndSaveIfNeeded(v => v.LaunchMonitor.BriteTixKit.NormalizationEnabled, value))
                {
                    return;
                }

                this.RaisePropertyChanged();
            }
        }

        public BriteTixKitBallTypeSetting BriteTixKitIndoorBallType
        {
            get => _settings.LaunchMonitor.BriteTixKit.IndoorBallType;

            set
            {
                if (!_settings.UpdateAndSaveIfNeeded(v => v.LaunchMonitor.BriteTixKit.IndoorBallType, value))
                {
                    return;
                }

                this.RaisePropertyChanged();
            }
        }

        public BriteTixKitBallTypeSetting BriteTixKitOutdoorBallType
        {
            get => _settings.LaunchMonitor.BriteTixKit.OutdoorBallType;

            set
            {
                if (!_settings.UpdateAndSaveIfNeeded(v => v.LaunchMonitor.BriteTixKit.OutdoorBallType, value))
                {
                    return;
                }

                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Bound to the search method defined in the constructor; it does nothing while a search is
        /// already running.
        /// </summary>
        public ICommand SearchCommand => _searchCommand;

        /// <summary>
        /// Filled by the constructor pipeline on the UI dispatcher and sorted by Name.
        /// </summary>
        public ReadOnlyObservableCollection<ILaunchMonitorSettingsEntryVM> Devices => _devices;

        /// <summary>
        /// Setting a device saves its Identifier, moves the checked mark from the previous entry to
        /// the new one, and raises the properties that depend on the selection.
        /// </summary>
        public ILaunchMonitorSettingsEntryVM? SelectedDevice
        {
            get => _selectedDevice;

            set
            {
                // Reference equality: a different entry instance with the same Identifier still
                // counts as a new selection.
                if (ReferenceEquals(_selectedDevice, value))
                {
                    return;
                }

                var lastValue = _selectedDevice;

                _selectedDevice = value;

                if (value is not null)
                {
                    // Setting null clears the selection but leaves the stored identifier in place.
                    _settings.UpdateAndSaveIfNeeded(v => v.LaunchMonitor.LaunchMonitor, value.Identifier);
                }

                if (lastValue is not null && !ReferenceEquals(lastValue, value))
                {
                    // Unchecks the entry that was selected before so the checked mark follows the
                    // selection.
                    lastValue.IsChecked = false;
                }

                if (value is not null)
                {
                    value.IsChecked = true;
                }

                this.RaisePropertyChanged();
                // ShowBriteTixKitConfiguration depends on SelectedDevice, so it must be raised
                // again here.
                this.RaisePropertyChanged(nameof(ShowBriteTixKitConfiguration));

                if (value is not null &&
                    value.Type == LaunchMonitorTypeEnum.BriteTixKit)
                {
                    // Making it raise updates for the britetix kit properties, so the values are updated
                    // with what the SettingsFile has
                    this.RaisePropertyChanged(nameof(BriteTixKitLocation));
                    // Each kit property is raised by name because their getters read the settings,
                    // which the view would otherwise not re-query.
                    this.RaisePropertyChanged(nameof(BriteTixKitNormalizationEnabled));
                    this.RaisePropertyChanged(nameof(BriteTixKitIndoorBallType));
                    this.RaisePropertyChanged(nameof(BriteTixKitOutdoorBallType));
                }
            }
        }

        /// <summary>
        /// Follows the AreSupported license stream; false until that stream emits.
        /// </summary>
        public bool LicenseLaunchMonitorEnabled => _licenseLaunchMonitorEnabled.Value;

        public bool ShowLaunchMonitorOptions => _showLaunchMonitorOptions.Value;

        /// <summary>
        /// Only the Warning setter changes this, so it always matches whether Warning has visible
        /// text.
        /// </summary>
        public bool ShowWarning
        {
            get => _showWarning;
            private set => this.RaiseAndSetIfChanged(ref _showWarning, value);
        }

        /// <summary>
        /// Writes straight to the settings object and raises a change on every assignment, even
        /// when the value is the same.
        /// </summary>
        public int TriggerDelayMs
        {
            get => _settings.LaunchMonitor.TriggerDelayMs;

            set
            {
                _settings.LaunchMonitor.TriggerDelayMs = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Setting Warning also updates ShowWarning; for example, "  " leaves ShowWarning false
        /// because whitespace-only text counts as no warning.
        /// </summary>
        public string Warning
        {
            get => _warning;
            private set
            {
                this.RaiseAndSetIfChanged(ref _warning, value);
                ShowWarning = !string.IsNullOrWhiteSpace(value);
            }
        }

        /// <summary>
        /// The finally block marks the instance disposed even if one of the disposals throws, so a
        /// second call does not retry the ones that were skipped. Disposing _subscriptions ends the
        /// device pipeline, which runs the removal handler for each remaining entry.
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }

            try
            {
                _isSearchingProp.Dispose();
                _showLaunchMonitorOptions.Dispose();
                _licenseLaunchMonitorEnabled.Dispose();
                _launchMonitorsSource.Dispose();
                _subscriptions.Dispose();
            }
            finally
            {
                _isDisposed = true;
            }
        }

        /// <summary>
        /// Maps each launch-monitor type to its license flag and reads that flag's current Value,
        /// so each support-check delegate answers from the flags at call time rather than from the
        /// values CombineLatest carried. Several types share one flag; for example, GaldaRio and
        /// GaldaRioMobileKit both read IsGaldaRioSupported. A type with no case throws
        /// NotImplementedException.
        /// </summary>
        private bool IsSupported(LaunchMonitorTypeEnum launchMonitorType)
        {
            return launchMonitorType switch
            {
                LaunchMonitorTypeEnum.GaldaRio or LaunchMonitorTypeEnum.GaldaRioMobileKit => _productModel.Features.LaunchMonitors.IsGaldaRioSupported.Value,
                LaunchMonitorTypeEnum.TruGolfE6 => _productModel.Features.LaunchMonitors.IsTruGolfE6Supported.Value,
                LaunchMonitorTypeEnum.TrackMan => _productModel.Features.LaunchMonitors.IsTrackManSupported.Value,
                LaunchMonitorTypeEnum.SkyTrak => _productModel.Features.LaunchMonitors.IsSkyTrakSupported.Value,
                LaunchMonitorTypeEnum.ForesightGC2WindowsUsb or LaunchMonitorTypeEnum.ForesightGC3Wifi or LaunchMonitorTypeEnum.ForesightGC3Usb => _productModel.Features.LaunchMonitors.IsForesightSupported.Value,
                LaunchMonitorTypeEnum.BriteTixKit => _productModel.Features.LaunchMonitors.IsBriteTixKitSupported.Value,
                _ => throw new System.NotImplementedException(),
            };
        }
    }
}
