/*
 * Presents the launch monitor hardware settings to the UI. It exposes flags that are read from and
 * written through HardwareSettings, a name-sorted collection of discovered devices, and a search
 * command. The constructor wires everything up. It pushes outside settings changes into the
 * properties and turns each device from the devices model into an entry VM that receives a
 * per-type license check. It moves list changes onto the UI dispatcher, shows a toast for each add
 * and remove, and restores the stored selection as devices arrive. License observables drive the
 * two licence-related flags, and hiding the options turns the enabled flag off.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using MelraLin.Collect.Core.LaunchMonitor;
using MelraLin.DomainModel.Collect.LaunchMonitor;
using MelraLin.Utils.Rx;
using MelraLin.WPF.VM;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings;
using MotionCatalyst.Settings.Hardware;
using ReactiveUI;
using TelnoRen.Model.Interfaces;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Settings.Hardware;
using System.Reactive;
using System.Windows.Input;
using DynamicData;

namespace TelnoRen.ViewModel.Settings.Hardware;

public sealed class LaunchMonitorSettingsVM : ReactiveObject, ILaunchMonitorSettingsVM
{
    /// <summary>
    /// Filled only by the device pipeline in the constructor; because ObserveOn comes before Bind,
    /// it is changed on the UI dispatcher.
    /// </summary>
    private readonly ReadOnlyObservableCollection<ILaunchMonitorSettingsEntryVM> _devices;
    private readonly ObservableAsPropertyHelper<bool> _licenseLaunchMonitorEnabled;
    private readonly ILicensedProductModel _productModel;
    private readonly HardwareSettings _settings;
    private readonly ObservableAsPropertyHelper<bool> _showLaunchMonitorOptions;
    /// <summary>
    /// Collects the constructor's subscriptions and property helpers so Dispose can release them in
    /// one call.
    /// </summary>
    private readonly DisposableGroup _subscriptions = new();
    private readonly SourceList<ILaunchMonitorSettingsEntryVM> _launchMonitorsSource = new();
    /// <summary>
    /// Set in Dispose so a second call returns at once.
    /// </summary>
    private bool _isDisposed;
    private bool _showWarning;
    private string _warning;
    private readonly ICommand _searchCommand;
    private ILaunchMonitorSettingsEntryVM? _selectedDevice;
    private readonly ObservableAsPropertyHelper<bool> _isSearchingProp;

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

        // Mirrors the connectivity model's stream; the search command reads it to skip starting a
        // search while one is running.
        _isSearchingProp = launchMonitorDeviceConnectivityModel.IsSearching.ToProperty(this,
            v => v.IsSearching);

        _warning = string.Empty;
        // Any failure from Search is logged here instead of escaping the command.
        _searchCommand = new DelegateCommand(async () =>
        {
            try
            {
                if (IsSearching)
                {
                    return;
                }

                await launchMonitorDeviceConnectivityModel.Search();
            }
            catch (Exception e)
            {
                Log.VM.Error(e, "Failed while updating/searching for launch monitors");
            }
        });
        // Starts from the stored value; the subscriptions below then track changes made elsewhere,
        // and DistinctUntilChanged drops repeats.
        IsLaunchMonitorEnabled = settings.LaunchMonitor.IsEnabled;

        settings
            .GetReactiveProperty(v => v.LaunchMonitor.IsEnabled)
            .DistinctUntilChanged()
            .Subscribe(v => IsLaunchMonitorEnabled = v)
            .AddTo(_subscriptions);

        settings
            .GetReactiveProperty(v => v.LaunchMonitor.UseAsTrigger)
            .DistinctUntilChanged()
            .Subscribe(v => IsUseAsTriggerChecked = v)
            .AddTo(_subscriptions);
        // The delegate emitted is always the same IsSupported method; what matters is the
        // re-emission whenever any of the six flags changes, so each entry VM re-checks its type.
        // IsSupported reads the flags' current .Value at call time. CombineLatest only emits once
        // every flag has produced a value.
        var isLaunchMonitorTypeAllowedFuncObs = productModel.Features.LaunchMonitors.IsGaldaRioSupported
            .CombineLatest(
                productModel.Features.LaunchMonitors.IsForesightSupported,
                productModel.Features.LaunchMonitors.IsSkyTrakSupported,
                productModel.Features.LaunchMonitors.IsTrackManSupported,
                productModel.Features.LaunchMonitors.IsTruGolfE6Supported,
                productModel.Features.LaunchMonitors.AreSupported)
            .Select(_ => new Func<LaunchMonitorTypeEnum, bool>(IsSupported));

        var sorter = new ValueComparer<ILaunchMonitorSettingsEntryVM>(static v => v.Name);

        // Order matters: toasts fire for raw adds and removes before sorting. Bind takes 25 as its
        // reset threshold, so larger changesets reset the collection instead of applying item by
        // item. The selection handler comes after Bind, so an entry is already in Devices when it
        // is selected.
        _subscriptions.Add(launchMonitorDevicesModel.Devices
            .Connect()
            .Transform(v => (ILaunchMonitorSettingsEntryVM) new LaunchMonitorSettingsEntryVM(v, isLaunchMonitorTypeAllowedFuncObs))
            .ObserveOn(schedulers.UiDispatcher)
            .OnItemRemoved(v =>
            {
                try
                {
                    toastVM.ShowToast($"Launch Monitor {v.Name} was removed");
                    // Unchecks the removed entry only when its Identifier matches the selected
                    // one. SelectedDevice itself still refers to it afterward. The catch keeps a
                    // failing toast or comparison from ending the pipeline.
                    if (SelectedDevice?.Identifier != null && v.Identifier != null && SelectedDevice.Identifier.Equals(v.Identifier))
                    {
                        SelectedDevice.IsChecked = false;
                    }

                }
                catch (Exception ex)
                {
                    Log.VM.Warn(ex, "Error during device removal notification");
                }
            })
            .OnItemAdded(v =>
            {
                toastVM.ShowToast($"Launch Monitor {v.Name} was found");
            })
            .Sort(sorter)
            .Bind(out _devices, 25)
            .OnItemAdded(v =>
            {
                // With no stored identifier, any added device whose type equals the stored type is
                // selected, so the last match wins. Example: stored type TrackMan, devices arrive
                // SkyTrakV1 then TrackMan, and the TrackMan entry is selected. Otherwise the
                // entry's Identifier is compared with the stored LaunchMonitor value.
                if (string.IsNullOrEmpty(_settings.LaunchMonitor.LaunchMonitorIdentifier)
                    && _settings.LaunchMonitor.LaunchMonitorType == v.Type)
                {
                    SelectedDevice = v;
                }
                else if (v.Identifier!.Equals(_settings.LaunchMonitor.LaunchMonitor))
                {
                    SelectedDevice = v;
                }
            })
            .SubCatchLog());


        // Follows AreSupported directly, with no error handling.
        _licenseLaunchMonitorEnabled = productModel.Features.LaunchMonitors.AreSupported
            .ToProperty(this, vm => vm.LicenseLaunchMonitorEnabled)
            .AddTo(_subscriptions);

        // Same source as LicenseLaunchMonitorEnabled, but an error is logged and ends the stream,
        // so the property keeps its last value (false if none arrived).
        _showLaunchMonitorOptions = productModel.Features.LaunchMonitors.AreSupported.Catch((Exception e) =>
            {
                Log.VM.Error(e, "Error when determining whether to show the launch monitor options or not");
                return Observable.Empty<bool>();
            })
            .ToProperty(this, vm => vm.ShowLaunchMonitorOptions)
            .AddTo(_subscriptions);

        // WhenAnyValue emits the current value on subscription, so the enabled setting is switched
        // off and saved at that point if the helper still holds false.
        _subscriptions.Add(this.WhenAnyValue(vm => vm.ShowLaunchMonitorOptions).Subscribe(lm =>
        {
            if (!lm)
            {
                IsLaunchMonitorEnabled = false;
            }
        }));
    }

    public bool IsSearching => _isSearchingProp.Value;

    public bool IsLaunchMonitorEnabled
    {
        get => _settings.LaunchMonitor.IsEnabled;
        set
        {
            // Raises the change only when UpdateAndSaveIfNeeded reports one, so the settings
            // subscription echoing the same value back stops here.
            if (!_settings.UpdateAndSaveIfNeeded(v => v.LaunchMonitor.IsEnabled, value))
            {
                return;
            }
            this.RaisePropertyChanged();
        }
    }

    public bool IsUseAsTriggerChecked
    {
        get => _settings.LaunchMonitor.UseAsTrigger;
        set
        {
            // Compares with the stored value first; the result of UpdateAndSaveIfNeeded is not
            // used.
            if (IsUseAsTriggerChecked == value)
            {
                return;
            }
            _settings.UpdateAndSaveIfNeeded(v => v.LaunchMonitor.UseAsTrigger, value);
            this.RaisePropertyChanged();
        }
    }

    public ICommand SearchCommand => _searchCommand;

    public ReadOnlyObservableCollection<ILaunchMonitorSettingsEntryVM> Devices => _devices;

    public ILaunchMonitorSettingsEntryVM? SelectedDevice
    {
        get => _selectedDevice;
        set
        {
            // Setting null keeps the stored identifier and only unchecks the old entry. A non-null
            // value is persisted by Identifier before the check marks are swapped.
            if (_selectedDevice == value)
            {
                return;
            }

            var oldSelectedItem = _selectedDevice;
            _selectedDevice = value;
            if (value != null)
            {
                _settings.UpdateAndSaveIfNeeded(v => v.LaunchMonitor.LaunchMonitor, value.Identifier);
            }

            if (oldSelectedItem is {} && oldSelectedItem != value)
            {
                oldSelectedItem.IsChecked = false;
            }

            if (value != null)
            {
                value.IsChecked = true;
            }

            this.RaisePropertyChanged();
        }
    }

    public bool LicenseLaunchMonitorEnabled => _licenseLaunchMonitorEnabled.Value;

    public bool ShowLaunchMonitorOptions => _showLaunchMonitorOptions.Value;

    public bool ShowWarning
    {
        get => _showWarning;
        private set => this.RaiseAndSetIfChanged(ref _showWarning, value);
    }

    public int TriggerDelayMs
    {
        get => _settings.LaunchMonitor.TriggerDelayMs;
        set
        {
            // Unlike the other setters, it assigns the setting directly and raises PropertyChanged
            // on every set, even for an unchanged value.
            _settings.LaunchMonitor.TriggerDelayMs = value;
            this.RaisePropertyChanged();
        }
    }

    public string Warning
    {
        get => _warning;
        private set
        {
            // ShowWarning stays true only while Warning holds non-whitespace text.
            this.RaiseAndSetIfChanged(ref _warning, value);
            ShowWarning = !string.IsNullOrWhiteSpace(value);
        }
    }

    public void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        // The flag is set in finally, so a throwing dispose still turns later calls into no-ops.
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
    /// FsPlatform and FsPlatformV2 share one license flag, and V3Cloud, GC2 and GC3 share another.
    /// Any type not listed throws, which would surface inside an entry VM's evaluation.
    /// </summary>
    private bool IsSupported(LaunchMonitorTypeEnum launchMonitorType)
    {
        return launchMonitorType switch
        {
            LaunchMonitorTypeEnum.FsPlatform => _productModel.Features.LaunchMonitors.IsGaldaRioSupported.Value,
            LaunchMonitorTypeEnum.FsPlatformV2 => _productModel.Features.LaunchMonitors.IsGaldaRioSupported.Value,
            LaunchMonitorTypeEnum.TruGolfE6 => _productModel.Features.LaunchMonitors.IsTruGolfE6Supported.Value,
            LaunchMonitorTypeEnum.TrackMan => _productModel.Features.LaunchMonitors.IsTrackManSupported.Value,
            LaunchMonitorTypeEnum.SkyTrakV1 => _productModel.Features.LaunchMonitors.IsSkyTrakSupported.Value,
            LaunchMonitorTypeEnum.V3Cloud or LaunchMonitorTypeEnum.GC2 or LaunchMonitorTypeEnum.GC3 => _productModel.Features.LaunchMonitors.IsForesightSupported.Value,
            _ => throw new ArgumentOutOfRangeException(nameof(launchMonitorType))
        };
    }
}
