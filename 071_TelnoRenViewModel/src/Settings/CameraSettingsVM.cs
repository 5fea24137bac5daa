/*
 * Turns the video-source service's warning and error lists, the enabled and licensed camera counts
 * and the device list into bindable properties for the camera settings page, and drives a mobile
 * camera card through idle, setup, pairing, connected and downloading states. The constructor does
 * all the wiring once: DynamicData and Rx streams become ObservableAsPropertyHelpers, and if
 * HwSystem.Current has a Service, its pairing, connection and setup events and the
 * connected-device cache are subscribed. Each event handler moves onto
 * ThreadingDiscipline.UiScheduler before it touches card or pairing state. A generated pairing
 * code starts a one-second countdown that clears the pairing state when it runs out, and every
 * card-state assignment asks MobileCameraCardExpansionPolicy whether to auto-expand the card.
 * Dispose stops the countdown, the property helpers and the _subscriptions group, which also
 * unhooks the HwSystem event handlers.
 */
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using DynamicData;
using DynamicData.Binding;
using Humanizer;
using MelraLin.Video.MobileCamera;
using MelraLin.Video.MobileCamera.Models;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings;
using MotionCatalyst.Settings.Video;
using ReactiveUI;
using TelnoRen.Model.Collect.Video;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Capture;
using TelnoRen.Model.Interfaces.FeatureFlags.Categories;
using MelraLin.Video.MobileCamera.Security;
using HwSystem = MelraLin.Video.MobileCamera.HwSystem;
using TelnoRen.ViewModel.Interfaces.Settings;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;
using TelnoRen.Installation.Info;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Threads;

namespace TelnoRen.ViewModel.Settings;

/// <summary>
/// Must be disposed, because the constructor attaches handlers to the HwSystem instance current at
/// construction, and only disposing _subscriptions detaches them.
/// </summary>
public sealed class CameraSettingsVM : ReactiveObject, ICameraSettingsVM, Splat.IEnableLogger, IDisposable
{
    /// <summary>
    /// Encoded into AppDownloadQRCode once, at construction; as a public const its value is
    /// compiled into any code that references it.
    /// </summary>
    public const string AppDownloadUrl = "https://vendor.example/mobile-app";

    /// <summary>
    /// Serves as the countdown start (300 seconds, shown as "5:00") and as the pairing toast's
    /// duration, so both run for the same span from the same moment.
    /// </summary>
    private static readonly TimeSpan PairingCodeValidity = TimeSpan.FromMinutes(5);

    /// <summary>
    /// Counts sources that are enabled, available and connected all at once; each AutoRefresh
    /// re-runs the filter after it when that flag changes, so a source that drops any one of the
    /// three leaves the count right away.
    /// </summary>
    private readonly ReactiveUI.ObservableAsPropertyHelper<int> _enabledCamerasProp;
    private readonly ISettingsModel _settings;
    private readonly IToastVM _toastVM;
    /// <summary>
    /// Assigned by Bind in the constructor and kept in step with the device list on the UI
    /// scheduler; VideoSources and CloseAllCamerasAsync read it.
    /// </summary>
    private readonly ReadOnlyObservableCollection<IVideoDeviceVM> _videoSourcesListVm;
    private bool _disposed;
    /// <summary>
    /// These four helpers are nullable because Dispose sets them to null; their getters then fall
    /// back to an empty string or false.
    /// </summary>
    private ObservableAsPropertyHelper<string>? _errorsProperty;
    private ObservableAsPropertyHelper<bool>? _hasErrorsProperty;
    private ObservableAsPropertyHelper<bool>? _hasWarningsProperty;
    private ObservableAsPropertyHelper<string>? _warningsProperty;
    private readonly ObservableAsPropertyHelper<int> _licensedCamerasProp;
    private readonly ObservableAsPropertyHelper<bool> _isMobileCameraSupportedProp;
    private BitmapSource? _mobileCameraQRCode;
    private BitmapSource? _appDownloadQRCode;
    private bool _hasActivePairingCode;
    private string? _activePairingCode;
    private string? _pendingPairingDeviceName;
    private string? _pendingPairingDeviceModel;
    private bool _requirePairingCode;
    /// <summary>
    /// Written through the MobileCameraCardState property, so that each assignment also goes
    /// through the auto-expand check.
    /// </summary>
    private MobileCameraCardState _mobileCameraCardState;
    private bool _isMobileCameraCardExpanded;
    /// <summary>
    /// Holds the card state at the moment the card was collapsed, or null while it is expanded; it
    /// is passed to MobileCameraCardExpansionPolicy.ShouldAutoExpand on each state assignment.
    /// </summary>
    private MobileCameraCardState? _collapsedForState;
    private string? _connectedMobileDeviceName;
    private string? _connectedMobileDeviceModel;
    private double _connectedMobileDeviceBattery;
    private long _connectedMobileDeviceStorage;
    private bool _isBatteryWarning;
    private bool _isStorageWarning;
    private bool _isBatteryCritical;
    private bool _isStorageCritical;
    private int _pairingCodeRemainingSeconds;
    /// <summary>
    /// Holds only the running countdown, so StartPairingCountdown can dispose the previous timer
    /// before it starts a new one.
    /// </summary>
    private IDisposable? _countdownSubscription;
    /// <summary>
    /// Owns the bindings, the event-unhook disposables and the countdowns, and disposes them all
    /// together in Dispose.
    /// </summary>
    private readonly DisposableGroup _subscriptions = new DisposableGroup();
    private string _batteryWarningText = string.Empty;
    private string _storageWarningText = string.Empty;
    private string _pairingCodeRemainingFormatted = string.Empty;
    /// <summary>
    /// UI-thread copy of hw.Connectivity.ConnectedDevices; UpdateCardStateFromDevices shows only
    /// the item at index 0, and the countdown's expiry checks its Count to choose between Connected
    /// and Idle.
    /// </summary>
    private readonly ObservableCollectionExtended<MobileDevice> _connectedMobileDevices = new();

    public CameraSettingsVM(ISettingsModel settings,
        ILicensedProductModel productModel,
        VideoSourceManagementService videoSourceManagementService,
        IHardwareFlagsModel hardwareFlags,
        IToastVM toastVM,
        IListOfVideoDevicesVM listOfVideoDevicesVM,
        INotificationSettingsVM notificationSettings)
    {
        // Only these three arguments and the two below are checked; listOfVideoDevicesVM and
        // productModel are dereferenced later in this constructor.
        ArgumentNullException.ThrowIfNull(videoSourceManagementService);
        ArgumentNullException.ThrowIfNull(hardwareFlags);
        ArgumentNullException.ThrowIfNull(toastVM);

        _settings = settings ?? throw new ArgumentNullException(nameof(settings));
        _toastVM = toastVM;
        NotificationSettings = notificationSettings ?? throw new ArgumentNullException(nameof(notificationSettings));

        // Runs before the mobile wiring, so the download QR code exists even when HwSystem.Current
        // is null; if generation fails it is logged and AppDownloadQRCode stays null.
        GenerateAppDownloadQrCode();

        // ObserveOn comes before Bind, so the bound collection changes on the UI thread; the
        // returned subscription goes into _subscriptions, so Dispose ends the binding.
        _subscriptions.Add(listOfVideoDevicesVM.VideoSourcesList.Connect().ObserveOn(ThreadingDiscipline.UiScheduler)
            .Bind(out _videoSourcesListVm).Subscribe());

        // Mirrors the hardware flag stream; until that stream emits, IsMobileCameraSupported reads
        // false.
        _isMobileCameraSupportedProp = hardwareFlags.AreMobileCamerasSupported.ToProperty(this, vm => vm.IsMobileCameraSupported);

        // ── Mobile Camera Settings Commands ──
        OpenMobileCameraSettingsCommand = ReactiveCommand.Create(() =>
        {
        });

        // Port change command - applies new ports to running server
        var canApplyPorts = this
            .WhenAnyValue(
                x => x.MobileCameraPort,
                x => x.MobileCameraUsbPort,
                (quic, usb) => quic != usb && IsValidPort(quic) && IsValidPort(usb));

        // Enabled by canApplyPorts only when the two ports differ and each lies in 1..65535, so
        // 5000/5000 or 5000/70000 disable it; with no HwSystem.Current the command finishes
        // without doing anything.
        ApplyPortSettingsCommand = ReactiveCommand.CreateFromTask(async () =>
        {
            var hw = HwSystem.Current;
            if (hw is not null)
            {
                await hw.RestartServerAsync(MobileCameraPort, (ushort)MobileCameraUsbPort);
            }
        }, canApplyPorts);

        // ── Card Interaction Commands ──
        ToggleMobileCameraCardCommand = ReactiveCommand.Create(() =>
        {
            // Goes through SetCardExpanded, so a collapse made here is recorded in
            // _collapsedForState, exactly as one made through the property setter.
            SetCardExpanded(!IsMobileCameraCardExpanded);
            // Runs on every toggle, whether it expands or collapses the card.
            NotificationSettings?.HideHighlightedFeature("Camera", "MobileCamera");
        });

        InstallAppleDevicesCommand = ReactiveCommand.Create(() =>
        {
            try
            {
                // UseShellExecute hands the store protocol link to the shell for resolution; a
                // failure to launch is logged and swallowed, so the command does not fault.
                Process.Start(new ProcessStartInfo
                {
                    FileName = "ms-windows-store://pdp/?productid=9NP83LWLPZ9K",
                    UseShellExecute = true
                });
            }
            catch (Exception ex)
            {
                Log.VM.Error(ex, "Failed to open Microsoft Store for Apple Devices");
            }
        });

        // Re-runs the setup check on the service and returns the card to Idle only when the check
        // reports that the requirement is gone; otherwise the card keeps its current state.
        CheckAppleDevicesAgainCommand = ReactiveCommand.CreateFromTask(async () =>
        {
            var hw = HwSystem.Current;
            if (hw is null) return;
            await hw.RecheckAppleDevicesSetupAsync().ConfigureAwait(false);
            if (!hw.IsAppleDevicesRequired)
                MobileCameraCardState = MobileCameraCardState.Idle;
        });

        // Feed warnings into UI property - catches service exceptions when resolve fails
        _warningsProperty = videoSourceManagementService.Warnings.Connect()
            .ToCollection()
            .Select(v => string.Join("\n", v.Select(x => x.FriendlyExplanation)))
            .Catch<string, Exception>(e =>
            {
                Log.VM.Error(e, "Error when retrieving warnings");
                // Catch swaps the error for an empty sequence, so after a failure the stream
                // completes and Warnings keeps its last value (or the empty fallback) with no more
                // updates; the other four pipelines below end the same way.
                return Observable.Empty<string>();
            })
            .ToProperty(this, v => v.Warnings);

        // Feed a flag that determines whether there are any warnings to display
        _hasWarningsProperty = videoSourceManagementService.Warnings.CountChanged
            .Select(v => v > 0)
            .Catch<bool, Exception>(e =>
            {
                Log.VM.Error(e, "Error when determining whether there are any warnings or not");
                return Observable.Empty<bool>();
            })
            .ToProperty(this, vm => vm.HasWarnings);

        // Feed errors into UI property - catches service exceptions when resolve fails
        _errorsProperty = videoSourceManagementService.Errors.Connect()
            .ToCollection()
            .Select(v => string.Join("\n", v.Select(x => x.FriendlyExplanation)))
            .Catch<string, Exception>(e =>
            {
                Log.VM.Error(e, "Error when retrieving the error text");
                return Observable.Empty<string>();
            })
            .ToProperty(this, v => v.Errors);

        // Feed a flag that determines whether there are any errors to display
        _hasErrorsProperty = videoSourceManagementService.Errors.CountChanged
            .Select(v => v > 0)
            .Catch<bool, Exception>(e =>
            {
                Log.VM.Error(e, "Error when determining whether there are any errors");
                return Observable.Empty<bool>();
            })
            .ToProperty(this, vm => vm.HasErrors);

        // Feed a flag that determines how many enabled video sources there are
        _enabledCamerasProp = videoSourceManagementService.VideoSources
            .Connect()
            .AutoRefresh(v => v.IsEnabled)
            .Filter(v => v.IsEnabled)
            .AutoRefresh(v => v.IsAvailable)
            .Filter(v => v.IsAvailable)
            .AutoRefresh(v => v.IsConnected)
            .Filter(v => v.IsConnected)
            .AsObservableList()
            .CountChanged
            .Catch<int, Exception>(e =>
            {
                Log.VM.Error(e, "Error when determining the number of enabled cameras");
                return Observable.Empty<int>();
            })
            .ToProperty(this, v => v.EnabledCameras);

        // Feed a flag that determines how many video sources are supported by your license
        _licensedCamerasProp = productModel.Features.Hardware.NumberOfVideoCameras
            .ToProperty(this, vm => vm.LicensedCameras);

        // ── Mobile Camera Event Subscriptions ──
        var hw = HwSystem.Current;
        // With no HwSystem or no Service, none of the mobile wiring below runs: the card stays
        // Idle, MobileCameraQRCode stays null and RequirePairingCode keeps false, whatever the
        // saved settings hold.
        if (hw?.Service is not null)
        {
            // Connect to mobile camera service events
            hw.Service.PairingCodeGenerated += OnPairingCodeGenerated;
            // The disposable below captures this hw instance, so disposal unhooks from the same
            // object even if HwSystem.Current later points elsewhere.
            hw.Service.DeviceConnected += OnDeviceConnected;
            _subscriptions.Add(Disposable.Create(() =>
            {
                hw.Service.PairingCodeGenerated -= OnPairingCodeGenerated;
                hw.Service.DeviceConnected -= OnDeviceConnected;
            }));

            // Unhooked through a second disposable that, like the one above, captures this same hw
            // instance.
            hw.AppleDevicesRequired += OnAppleDevicesRequired;
            hw.AppleDevicesResolved += OnAppleDevicesResolved;
            _subscriptions.Add(Disposable.Create(() =>
            {
                hw.AppleDevicesRequired -= OnAppleDevicesRequired;
                hw.AppleDevicesResolved -= OnAppleDevicesResolved;
            }));
            // Calls the handler directly when the requirement is already in effect at
            // construction, so the card reflects it without waiting for a further event.
            if (hw.IsAppleDevicesRequired)
                OnAppleDevicesRequired(hw, EventArgs.Empty);

            // Load current pairing mode from settings and apply to running HwSystem
            _requirePairingCode = _settings.Video.MobileCameraPairingMode == MobileCameraPairingModeEnum.RequireCode;
            // Pushes the saved mode into the running service, so the service and
            // RequirePairingCode agree from the start.
            hw.Service.PairingSettings.Mode = _requirePairingCode
                ? PairingMode.RequireCode
                : PairingMode.Auto;

            // Subscribe to connected mobile devices
            _subscriptions.Add(hw.Connectivity.ConnectedDevices.Connect()
                .ObserveOn(ThreadingDiscipline.UiScheduler)
                .Bind(_connectedMobileDevices)
                .Subscribe());

            // Watch for device health changes (battery/storage warnings)
            _subscriptions.Add(hw.Connectivity.ConnectedDevicesCache
                .Connect(includeInlineChanges: true)
                .ObserveOn(ThreadingDiscipline.UiScheduler)
                .Subscribe(_ =>
                {
                    // includeInlineChanges makes in-place updates, such as a changing battery
                    // level, trigger this refresh as well as adds and removes; the displayed data
                    // itself comes from _connectedMobileDevices.
                    UpdateCardStateFromDevices();
                }));

            // Generate initial QR code
            GenerateQrCode(hw);
        }
    }

    /// <summary>
    /// Builds a connection URL from the service's host, WebSocket port, service name and fallback
    /// host, escaping the last two, and renders it as the QR code the phone scans; any failure is
    /// logged and leaves the previous code in place.
    /// </summary>
    private void GenerateQrCode(HwSystem hwSystem)
    {
        try
        {
            var connectionInfo = hwSystem.Service.CreateConnectionInfo();
            var url = $"sc-cam://{connectionInfo.Host}:{connectionInfo.WebSocketPort}?service={Uri.EscapeDataString(connectionInfo.ServiceName)}&fallback={Uri.EscapeDataString(connectionInfo.FallbackHost)}";
            MobileCameraQRCode = QRCodeService.GenerateQRCode(url, 10);
        }
        catch (Exception ex)
        {
            Log.VM.Error(ex, "Failed to generate mobile camera QR code");
        }
    }

    private void GenerateAppDownloadQrCode()
    {
        try
        {
            AppDownloadQRCode = QRCodeService.GenerateQRCode(AppDownloadUrl, 10);
        }
        catch (Exception ex)
        {
            Log.VM.Error(ex, "Failed to generate app download QR code");
        }
    }

    // ── Mobile Camera Event Handlers ──

    private void OnPairingCodeGenerated(object? sender, PairingCodeEventArgs e)
    {
        // The event may arrive on a service thread, so every property change and the toast are
        // scheduled onto the UI scheduler.
        ThreadingDiscipline.UiScheduler.Schedule(() =>
        {
            ActivePairingCode = e.PairingCode;
            PendingPairingDeviceName = e.DeviceName;
            PendingPairingDeviceModel = e.DeviceModel;
            HasActivePairingCode = true;
            MobileCameraCardState = MobileCameraCardState.WaitingForDevices;
            // Restarts the countdown at 300 seconds even if an earlier code was still counting
            // down.
            StartPairingCountdown();

            // The device label gets the model in parentheses only when the model is non-empty:
            // name "Phone" with model "X1" gives "Phone (X1)", and with an empty model just
            // "Phone".
            _toastVM.ShowToast(new ToastOptions
            {
                Text = Model.Interfaces.Platform.Loc.Service.GetFormattedString("Settings.Camera.PairingCodeToast",
                    string.IsNullOrEmpty(e.DeviceModel) ? e.DeviceName : $"{e.DeviceName} ({e.DeviceModel})",
                    e.PairingCode),
                Duration = PairingCodeValidity,
                HideOnClick = false,
                IsCloseButtonVisible = true
            });
        });
    }

    /// <summary>
    /// Called by HwSystem when Apple device support is required. Shows the
    /// "Install Apple Devices" panel, but only while the card is idle so it
    /// doesn't replace a pairing or connected state.
    /// </summary>
    private void OnAppleDevicesRequired(object? sender, EventArgs e)
    {
        ThreadingDiscipline.UiScheduler.Schedule(() =>
        {
            // The assignment goes through the MobileCameraCardState setter, so it may also
            // auto-expand the card.
            if (MobileCameraCardState == MobileCameraCardState.Idle)
                MobileCameraCardState = MobileCameraCardState.AppleDevicesRequired;
        });
    }

    /// <summary>
    /// Called by HwSystem when Apple device support is resolved. If the card is
    /// still showing the Apple-devices-required panel, it goes back to Idle.
    /// </summary>
    private void OnAppleDevicesResolved(object? sender, EventArgs e)
    {
        ThreadingDiscipline.UiScheduler.Schedule(() =>
        {
            if (MobileCameraCardState == MobileCameraCardState.AppleDevicesRequired)
                MobileCameraCardState = MobileCameraCardState.Idle;
        });
    }

    /// <summary>
    /// Clears the pairing state first, so the countdown cannot later reset the card to Idle or
    /// Connected; the warning flags and texts are not set here but by UpdateCardStateFromDevices.
    /// </summary>
    private void OnDeviceConnected(object? sender, MobileDevice device)
    {
        ThreadingDiscipline.UiScheduler.Schedule(() =>
        {
            ClearPairingState();
            ConnectedMobileDeviceName = device.DisplayName;
            ConnectedMobileDeviceModel = device.DeviceModel;
            ConnectedMobileDeviceBattery = device.BatteryLevel;
            ConnectedMobileDeviceStorage = device.StorageRemaining;
            MobileCameraCardState = MobileCameraCardState.Connected;
        });
    }

    /// <summary>
    /// Recomputes the card from the bound device list: the first device drives the details and
    /// health flags, the Stopping state maps to Downloading, and an empty list resets the card
    /// unless a pairing code is still showing.
    /// </summary>
    private void UpdateCardStateFromDevices()
    {
        // Scheduled on UI thread from ConnectedDevicesCache.Connect subscription.

        if (_connectedMobileDevices.Count > 0)
        {
            // Only the first connected device appears on the card; any others in the list are
            // ignored here.
            var device = _connectedMobileDevices[0];
            ConnectedMobileDeviceName = device.DisplayName;
            ConnectedMobileDeviceModel = device.DeviceModel;
            ConnectedMobileDeviceBattery = device.BatteryLevel;
            ConnectedMobileDeviceStorage = device.StorageRemaining;

            // Check for battery/storage warnings using thresholds
            var thresholds = DeviceHealthThresholds.Default;
            // A reading of exactly 0 never sets a flag, because each test requires a value above
            // zero as well as below the threshold.
            IsBatteryWarning = device.BatteryLevel > 0 && device.BatteryLevel < thresholds.BatteryWarning;
            IsBatteryCritical = device.BatteryLevel > 0 && device.BatteryLevel < thresholds.BatteryCritical;
            IsStorageWarning = device.StorageRemaining > 0 && device.StorageRemaining < thresholds.StorageWarning;
            IsStorageCritical = device.StorageRemaining > 0 && device.StorageRemaining < thresholds.StorageCritical;
            // BatteryLevel is a fraction here: 0.456 becomes "~46%", because F0 rounds to a whole
            // percent.
            BatteryWarningText = $"~{device.BatteryLevel * 100:F0}%";
            // Humanizer picks the unit and "0.#" keeps at most one decimal, so 1536 bytes becomes
            // "1.5 KB".
            StorageWarningText = ByteSize.FromBytes(device.StorageRemaining).Humanize("0.#");

            // If the device is stopping its stream, show downloading
            if (device.State == MobileDeviceState.Stopping)
            {
                // Returns early so that the Connected assignment below does not overwrite
                // Downloading.
                MobileCameraCardState = MobileCameraCardState.Downloading;
                return;
            }

            // Otherwise show connected
            MobileCameraCardState = MobileCameraCardState.Connected;
        }
        else if (!HasActivePairingCode)
        {
            // No device and no active code: every device field, flag and text goes back to its
            // empty value before the card returns to Idle.
            ConnectedMobileDeviceName = null;
            ConnectedMobileDeviceModel = null;
            ConnectedMobileDeviceBattery = 0;
            ConnectedMobileDeviceStorage = 0;
            IsBatteryWarning = false;
            IsStorageWarning = false;
            IsBatteryCritical = false;
            IsStorageCritical = false;
            BatteryWarningText = string.Empty;
            StorageWarningText = string.Empty;
            MobileCameraCardState = MobileCameraCardState.Idle;
        }
        // else: pairing code still active, don't clear the card
    }

    /// <summary>
    /// Stops any earlier timer first, so repeated codes never run two countdowns; each tick takes
    /// one second off, giving "4:59" after the first tick, and at 0 the pairing state is cleared.
    /// </summary>
    private void StartPairingCountdown()
    {
        StopPairingCountdown();
        PairingCodeRemainingSeconds = (int)PairingCodeValidity.TotalSeconds;
        _countdownSubscription = Observable.Interval(TimeSpan.FromSeconds(1))
            .ObserveOn(ThreadingDiscipline.UiScheduler)
            .Subscribe(_ =>
            {
                PairingCodeRemainingSeconds--;
                if (PairingCodeRemainingSeconds <= 0)
                {
                    ClearPairingState();
                    // On expiry the card goes to Connected if a device is still listed, otherwise
                    // to Idle.
                    MobileCameraCardState = _connectedMobileDevices.Count > 0
                        ? MobileCameraCardState.Connected
                        : MobileCameraCardState.Idle;
                }
            });
        // Added to _subscriptions so that Dispose also ends a countdown that is still running.
        _subscriptions.Add(_countdownSubscription);
    }

    private void StopPairingCountdown()
    {
        // Disposing stops the interval; setting the field to null lets later calls see that no
        // countdown is running.
        _countdownSubscription?.Dispose();
        _countdownSubscription = null;
        // Setting 0 also refreshes the formatted text to "0:00".
        PairingCodeRemainingSeconds = 0;
    }

    /// <summary>
    /// Shared by device connection and countdown expiry; it leaves MobileCameraCardState for the
    /// caller to set.
    /// </summary>
    private void ClearPairingState()
    {
        StopPairingCountdown();
        HasActivePairingCode = false;
        ActivePairingCode = null;
        PendingPairingDeviceName = null;
        PendingPairingDeviceModel = null;
    }

    // ── ICameraSettingsVM properties ──

    public int EnabledCameras => _enabledCamerasProp.Value;

    /// <summary>
    /// Joined with newlines from each error's FriendlyExplanation, so errors "A" and "B" give
    /// "A\nB", and an empty list gives an empty string.
    /// </summary>
    public string Errors => _errorsProperty?.Value ?? string.Empty;

    /// <summary>
    /// Falls back to false once Dispose has set the helper to null.
    /// </summary>
    public bool HasErrors => _hasErrorsProperty?.Value ?? false;

    public bool HasWarnings => _hasWarningsProperty?.Value ?? false;

    public int LicensedCameras => _licensedCamerasProp.Value;

    public ReadOnlyObservableCollection<IVideoDeviceVM> VideoSources => _videoSourcesListVm;

    /// <summary>
    /// Built like Errors: one line per warning's FriendlyExplanation, empty when there are none or
    /// after disposal.
    /// </summary>
    public string Warnings => _warningsProperty?.Value ?? string.Empty;

    // ── Mobile Camera properties ──

    public bool IsMobileCameraSupported => _isMobileCameraSupportedProp.Value;

    public BitmapSource? MobileCameraQRCode
    {
        get => _mobileCameraQRCode;
        private set => this.RaiseAndSetIfChanged(ref _mobileCameraQRCode, value);
    }

    public BitmapSource? AppDownloadQRCode
    {
        get => _appDownloadQRCode;
        private set => this.RaiseAndSetIfChanged(ref _appDownloadQRCode, value);
    }

    public ICommand OpenMobileCameraSettingsCommand { get; }

    public ICommand ApplyPortSettingsCommand { get; }

    // Pairing Code Display
    public bool HasActivePairingCode
    {
        get => _hasActivePairingCode;
        private set => this.RaiseAndSetIfChanged(ref _hasActivePairingCode, value);
    }

    public string? ActivePairingCode
    {
        get => _activePairingCode;
        private set => this.RaiseAndSetIfChanged(ref _activePairingCode, value);
    }

    public string? PendingPairingDeviceName
    {
        get => _pendingPairingDeviceName;
        private set => this.RaiseAndSetIfChanged(ref _pendingPairingDeviceName, value);
    }

    public string? PendingPairingDeviceModel
    {
        get => _pendingPairingDeviceModel;
        private set => this.RaiseAndSetIfChanged(ref _pendingPairingDeviceModel, value);
    }

    // ── Mobile Camera Card State ──

    public MobileCameraCardState MobileCameraCardState
    {
        get => _mobileCameraCardState;
        private set
        {
            // The previous state is captured before the assignment so the policy can see the
            // transition; the policy is asked on every assignment, including one that repeats the
            // current state.
            var prev = _mobileCameraCardState;
            this.RaiseAndSetIfChanged(ref _mobileCameraCardState, value);

            if (MobileCameraCardExpansionPolicy.ShouldAutoExpand(prev, value, _collapsedForState))
            {
                SetCardExpanded(true);
            }
        }
    }

    public bool IsMobileCameraCardExpanded
    {
        get => _isMobileCameraCardExpanded;
        // Routes user changes through SetCardExpanded, so a collapse made by binding is remembered
        // just like one made by the toggle command.
        set => SetCardExpanded(value);
    }

    private void SetCardExpanded(bool isExpanded)
    {
        this.RaiseAndSetIfChanged(ref _isMobileCameraCardExpanded, isExpanded);
        // Collapsing while Connected stores Connected; expanding stores null, so the next collapse
        // records a fresh state.
        _collapsedForState = isExpanded ? null : MobileCameraCardState;
    }

    public ICommand ToggleMobileCameraCardCommand { get; }

    public ICommand InstallAppleDevicesCommand { get; }

    public ICommand CheckAppleDevicesAgainCommand { get; }

    public INotificationSettingsVM NotificationSettings { get; }

    // Connected Mobile Device Card Properties
    public string? ConnectedMobileDeviceName
    {
        get => _connectedMobileDeviceName;
        private set => this.RaiseAndSetIfChanged(ref _connectedMobileDeviceName, value);
    }

    public string? ConnectedMobileDeviceModel
    {
        get => _connectedMobileDeviceModel;
        private set => this.RaiseAndSetIfChanged(ref _connectedMobileDeviceModel, value);
    }

    public double ConnectedMobileDeviceBattery
    {
        get => _connectedMobileDeviceBattery;
        private set => this.RaiseAndSetIfChanged(ref _connectedMobileDeviceBattery, value);
    }

    public long ConnectedMobileDeviceStorage
    {
        get => _connectedMobileDeviceStorage;
        private set => this.RaiseAndSetIfChanged(ref _connectedMobileDeviceStorage, value);
    }

    public bool IsBatteryWarning
    {
        get => _isBatteryWarning;
        private set => this.RaiseAndSetIfChanged(ref _isBatteryWarning, value);
    }

    public bool IsStorageWarning
    {
        get => _isStorageWarning;
        private set => this.RaiseAndSetIfChanged(ref _isStorageWarning, value);
    }

    public bool IsBatteryCritical
    {
        get => _isBatteryCritical;
        private set => this.RaiseAndSetIfChanged(ref _isBatteryCritical, value);
    }

    public bool IsStorageCritical
    {
        get => _isStorageCritical;
        private set => this.RaiseAndSetIfChanged(ref _isStorageCritical, value);
    }

    public string BatteryWarningText
    {
        get => _batteryWarningText;
        private set => this.RaiseAndSetIfChanged(ref _batteryWarningText, value);
    }

    public string StorageWarningText
    {
        get => _storageWarningText;
        private set => this.RaiseAndSetIfChanged(ref _storageWarningText, value);
    }

    public int PairingCodeRemainingSeconds
    {
        get => _pairingCodeRemainingSeconds;
        private set
        {
            this.RaiseAndSetIfChanged(ref _pairingCodeRemainingSeconds, value);
            // Splits the seconds into minutes and zero-padded seconds: 300 gives "5:00" and 125
            // gives "2:05".
            PairingCodeRemainingFormatted = $"{value / 60}:{value % 60:D2}";
        }
    }

    public string PairingCodeRemainingFormatted
    {
        get => _pairingCodeRemainingFormatted;
        private set => this.RaiseAndSetIfChanged(ref _pairingCodeRemainingFormatted, value);
    }

    public bool RequirePairingCode
    {
        get => _requirePairingCode;
        set
        {
            // Returns early on an unchanged value, so nothing is saved or logged when the mode
            // does not change.
            if (_requirePairingCode == value) return;
            this.RaiseAndSetIfChanged(ref _requirePairingCode, value);

            // Apply to running service
            var hw = HwSystem.Current;
            if (hw?.Service is not null)
            {
                // Applied to the running service only when one exists; the setting below is saved
                // either way.
                hw.Service.PairingSettings.Mode = value
                    ? PairingMode.RequireCode
                    : PairingMode.Auto;
            }

            // Persist to settings
            _settings.Video.MobileCameraPairingMode = value
                ? MobileCameraPairingModeEnum.RequireCode
                : MobileCameraPairingModeEnum.Auto;
            // Saves the whole video settings object, not just this field.
            _settings.Video.Save();

            Log.Video.Info($"Pairing mode changed to: {(value ? "RequireCode" : "Auto")}");
        }
    }

    public int MobileCameraPort
    {
        // Has no backing field: it reads and writes the settings directly and saves on each
        // change, but the running server picks up a new port only through
        // ApplyPortSettingsCommand.
        get => _settings.Video.MobileCameraPort;
        set
        {
            if (_settings.Video.MobileCameraPort != value)
            {
                _settings.Video.MobileCameraPort = value;
                _settings.Video.Save();
                // Raising the change re-evaluates canApplyPorts, which enables or disables
                // ApplyPortSettingsCommand.
                this.RaisePropertyChanged();
            }
        }
    }

    public int MobileCameraUsbPort
    {
        get => _settings.Video.MobileCameraUsbPort;
        set
        {
            // Same pattern as MobileCameraPort; the two ports must differ for the apply command to
            // be enabled.
            if (_settings.Video.MobileCameraUsbPort != value)
            {
                _settings.Video.MobileCameraUsbPort = value;
                _settings.Video.Save();
                this.RaisePropertyChanged();
            }
        }
    }

    public string ProductName => ProductInformation.ProductName;

    private static bool IsValidPort(int port)
    {
        // Accepts 1 through 65535; 0, negative values and values above 65535 are rejected.
        return port is > 0 and <= 65535;
    }

    public async Task CloseAllCamerasAsync()
    {
        if (_videoSourcesListVm is not null)
        {
            // Closes all cameras concurrently and waits for every one; if any close throws, the
            // awaited WhenAll rethrows and the Save below does not run.
            await Task.WhenAll(_videoSourcesListVm.Select(v => v.CloseCameraAsync()));
            _settings.Video.Save();
        }
    }

    /// <summary>
    /// Releases resources owned by this view model
    /// </summary>
    public void Dispose()
    {
        // Makes repeated calls no-ops once a first call has run.
        if (_disposed) return;

        try
        {
            // Stopped before the helpers and subscriptions, which also resets the remaining time
            // to 0.
            StopPairingCountdown();

            _errorsProperty?.Dispose();
            _errorsProperty = null;

            _warningsProperty?.Dispose();
            _warningsProperty = null;

            _hasWarningsProperty?.Dispose();
            _hasWarningsProperty = null;

            _hasErrorsProperty?.Dispose();
            _hasErrorsProperty = null;

            // Detaches the HwSystem event handlers and ends the bindings, the cache subscription
            // and any countdown added to the group.
            _subscriptions.Dispose();
            _licensedCamerasProp?.Dispose();
            _enabledCamerasProp.Dispose();
            _isMobileCameraSupportedProp?.Dispose();
        }
        finally
        {
            // Set in finally, so a disposal that throws partway still marks the object disposed
            // and a second call does not retry.
            _disposed = true;
        }
    }
}
