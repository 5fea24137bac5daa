using EltaZa.LaunchMonitor;
using MelraLin.Collect.Core.LaunchMonitor;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings.Hardware;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Reactive.Subjects;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Point = EltaZa.LaunchMonitor.PointCloudPoint;

namespace MelraLin.Collect.BriteTixKit;

/// <summary>
/// Adapts one BriteTix KIT device to the launch monitor receiver contract. Device calls are
/// blocking wrappers over the SDK's async methods, and device events update the launch, stroke,
/// sensor and tracker state.
/// </summary>
public sealed class Receiver :
    ILaunchMonitorReceiver,
    IDisposable
{
    [NotNull]
    // ReSharper disable once ConvertToAutoPropertyWhenPossible
    readonly IDevice _device;
    readonly LaunchMonitorSettings _settings;
    bool _disposed;


    // Track whether the device was explicitly disconnected by the user
    bool _wasDisconnectedByUser;

    // Track whether we're subscribed to device events
    bool _isSubscribed;

    // Track the last known device state string for sensor state messages
    string _lastDeviceState = "Unknown";

    // Track whether settings were synced from device at connect time
    bool _settingsSyncedFromDevice;

    // Track battery state for sensor state display
    int? _batteryLevel;
    bool? _batteryCharging;
    BatteryStatus? _batteryStatus;

    // Track the pending shot for trajectory fetch
    Shot? _pendingTrajectoryShot;
    /// <summary>
    /// An int so that Interlocked can use it. 1 means a fetch owns the trajectory slot, and 0 means
    /// the slot is free.
    /// </summary>
    int _trajectoryFetchInProgress;

    // Debug recording fields
    int _recordedShotCount;
    /// <summary>
    /// Null means unknown, true means a fetch succeeded, and false means the device refused for
    /// lack of a licence.
    /// </summary>
    bool? _isPointCloudAuthorized;
    /// <summary>
    /// Used when DebugRecordingDirectory is empty.
    /// </summary>
    static readonly string DefaultDebugRecordingDirectory =
        Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "MelraLin", "MotionCatalyst", "KitRecordings");

    /// <summary>
    /// When NotReady has been observed continuously for this long, assume
    /// the device has entered sleep mode and update the UI accordingly.
    /// </summary>
    static readonly TimeSpan SleepDetectionThreshold = TimeSpan.FromSeconds(10);

    // Track when NotReady started for idle-based sleep detection
    DateTime? _notReadySince;

    // Track whether we wrote Active but haven't confirmed the device woke up yet
    bool _wakeRequested;

    public Receiver(
        [NotNull] IDevice device,
        LaunchMonitorIdentifier identifier,
        LaunchMonitorAddress address,
        LaunchMonitorMetadata metadata,
        LaunchMonitorSettings settings)
    {
        this.Identifier = identifier;
        this.Address = address;
        this.Metadata = metadata;

        _device = (device ?? throw new ArgumentNullException(nameof(device)));
        _settings = (settings 
                     ?? throw new ArgumentNullException(nameof(settings)));
    }

    public event Action? OnLaunchData;

    public event Action<String>? OnRawDataReceived;

    public event Action? OnSensorStateChanged;

    public event Action? OnStrokeConditionsChanged;

    public event Action? OnStrokeData;

    public event Action? OnTrackerStateChanged;

    public LaunchMonitorAddress Address { get; }

    public BehaviorSubject<String?> Error { get; } =
        new(null);

    public LaunchMonitorMetadata Metadata { get; }

    public LaunchMonitorIdentifier Identifier { get; }

    public IDevice Device => _device;

    /// <summary>
    /// When true, captured shots are saved to a JSON file.
    /// </summary>
    public bool DebugRecordingEnabled { get; set; }

    /// <summary>
    /// Directory where debug recordings are saved.
    /// Defaults to a known subfolder under LocalApplicationData.
    /// </summary>
    public string DebugRecordingDirectory { get; set; } = DefaultDebugRecordingDirectory;

    /// <summary>
    /// Raised after a shot is recorded to debug file.
    /// The argument is the file path of the recording.
    /// </summary>
    public event Action<string>? OnDebugShotRecorded;

    LaunchData _launchData;

    public LaunchData LaunchData
    {
        get => _launchData;
        private set
        {
            // Compares references, so each newly parsed instance raises the event even when its
            // values are the same.
            if (ReferenceEquals(_launchData, value))
            {
                return;
            }

            _launchData = value;
            OnLaunchData?.Invoke();
        }
    }

    SensorState _sensorState;

    public SensorState SensorState
    {
        get => _sensorState;
        private set
        {
            if (ReferenceEquals(_sensorState, value))
            {
                return;
            }

            _sensorState = value;
            OnSensorStateChanged?.Invoke();
        }
    }

    /// <summary>
    /// Always null, because this receiver supplies no stroke conditions.
    /// </summary>
    public StrokeConditions? StrokeConditions => null;

    StrokeData? _strokeData;

    public StrokeData? StrokeData
    {
        get => _strokeData;
        private set
        {
            if (ReferenceEquals(_strokeData, value))
            {
                return;
            }

            _strokeData = value;
            OnStrokeData?.Invoke();
        }
    }

    TrackerState _trackerState;

    public TrackerState TrackerState
    {
        get => _trackerState;
        private set
        {
            // Uses ==, unlike the other setters, which compare references.
            if (_trackerState == value)
            {
                return;
            }

            _trackerState = value;
            OnTrackerStateChanged?.Invoke();
        }
    }

    public void Arm()
    {
        try
        {
            // Each SDK call is started on the thread pool and then blocked on, so its
            // continuations do not need the caller's synchronization context.
            Log.Collect.Trace($"BriteTix KIT Arm() called, current state: {_device.State}");

            // Write Active so the device wakes from sleep. ConservingPower is
            // only for long-term "I'm done with the kit" state, not for normal
            // session management.
            Task.Run(() => _device.SetPowerState(PowerState.Active))
                .GetAwaiter()
                .GetResult();

            // NotReady is still being tracked, so the device may be asleep. Waking Up is shown,
            // and the sleep check will not replace it until the device reports a state other than
            // NotReady.
            if (_notReadySince.HasValue)
            {
                _wakeRequested = true;
                this.UpdateSensorState();
            }

            // Runs after the wake so the device can accept writes, and before tracking and arming
            // so the shot is measured with the user's settings. It does nothing if the
            // connect-time read failed.
            this.ApplyConfiguredSettings();

            Task.Run(() => _device.SetConfiguration(ConfigurationId.Tracking, true))
                .GetAwaiter()
                .GetResult();
            Task.Run(() => _device.Arm())
                .GetAwaiter()
                .GetResult();

            Log.Collect.Trace($"BriteTix KIT Arm() completed - state after: {_device.State}");
        }
        catch (Exception ex)
        {
            Log.Collect.Warn(ex, "Failed to activate BriteTix Kit session");
        }
    }

    public void Disarm()
    {
        try
        {
            Log.Collect.Info($"BriteTix KIT Disarm() called, current state: {_device.State}");

            // If plugged in, keep alive for UI responsiveness and quick re-arming
            if (_batteryCharging == true)
            {
                // A null value, before any battery event has arrived, is treated as running on
                // battery.
                Log.Collect.Info("BriteTix KIT is plugged in, staying active");
                return;
            }

            // On battery, put into conserving power to save battery
            // Device stays connected via Bluetooth LE, just reduced power
            Task.Run(() => _device.SetPowerState(PowerState.ConservingPower))
                .GetAwaiter()
                .GetResult();

            Log.Collect.Info("BriteTix KIT sent to sleep to conserve battery");
        }
        catch (Exception ex)
        {
            Log.Collect.Warn(ex, "Failed to set BriteTix Kit to sleep");
        }
    }

    public void Connect()
    {
        try
        {
            // Handlers are removed first so that a repeat Connect does not attach every handler
            // twice.
            if (_isSubscribed)
            {
                // Clean up subscription before reconnecting
                UnhookDevice(_device);
            }
            HookDevice(_device);

            // Reset the disconnect flag so we can properly detect
            // if the device is unplugged
            _wasDisconnectedByUser = false;

            // Auto-reconnect is off, so a dropped link reaches DeviceOnStateChanged as
            // Disconnected and is reported as ConnectionLost.
            Task.Run(() => _device.Connect(autoReconnect: false, enableFailOver: false))
                .GetAwaiter()
                .GetResult();

            // Sync all configuration from device - device is source of truth
            this.SyncSettingsFromDevice();

            LogDeviceInformation();
        }
        catch (Exception ex)
        {
            Log.Collect.Warn(ex,
                $"Failed to connect to BriteTix Kit device {_device.Id}, unhooking");

            // Event handlers are removed so a failed device raises nothing here, and then the
            // exception is passed to the caller.
            UnhookDevice(_device);
            throw;
        }
    }

    private void SyncSettingsFromDevice()
    {
        try
        {
            // The four reads run in sequence inside one background task, and any failure drops all
            // four.
            var (location, normalization, indoorBall, outdoorBall) =
                Task.Run(async () =>
                {
                    var loc = (Location)await _device.GetConfiguration(ConfigurationId.Location);
                    var norm = (bool)await _device.GetConfiguration(ConfigurationId.NormalizationEnabled);
                    var indoor = (BallType)await _device.GetConfiguration(ConfigurationId.IndoorBallType);
                    var outdoor = (BallType)await _device.GetConfiguration(ConfigurationId.OutdoorBallType);
                    return (loc, norm, indoor, outdoor);
                })
                .GetAwaiter()
                .GetResult();

            // Sync device configuration → portable settings (device is source of truth)
            _settings.BriteTixKit.Location =
                FromSdkLocation(location);
            _settings.BriteTixKit.NormalizationEnabled =
                normalization;
            _settings.BriteTixKit.IndoorBallType =
                FromSdkBallType(indoorBall);
            _settings.BriteTixKit.OutdoorBallType =
                FromSdkBallType(outdoorBall);
            // This is the only place the flag becomes true. It allows ApplyConfiguredSettings to
            // push host values to the device.
            _settingsSyncedFromDevice = true;

            Log.Collect.Info(
                $"Synced BriteTix KIT config from device - " +
                $"Location: {location}, Normalization: {normalization}, " +
                $"Indoor ball: {indoorBall}, Outdoor ball: {outdoorBall}");
        }
        catch (Exception ex)
        {
            // The flag stays false, so Arm will not write possibly stale host settings to the
            // device.
            Log.Collect.Warn(ex,
                "Failed to read BriteTix KIT configuration from device, " +
                "will not push settings on Arm");
        }
    }

    void ApplyConfiguredSettings()
    {
        if (!_settingsSyncedFromDevice)
        {
            Log.Collect.Warn(
                "Skipping ApplyConfiguredSettings — settings were not synced from device");
            return;
        }

        var location = ToSdkLocation(_settings.BriteTixKit.Location);
        var normalizationEnabled = _settings.BriteTixKit.NormalizationEnabled;
        var indoorBallType = ToSdkBallType(_settings.BriteTixKit.IndoorBallType);
        var outdoorBallType = ToSdkBallType(_settings.BriteTixKit.OutdoorBallType);

        // The values are read on the calling thread and then written in order. A failed write does
        // not stop the ones after it.
        Task.Run(async () =>
        {
            await SetConfigurationAsync(ConfigurationId.Location, location);
            await SetConfigurationAsync(ConfigurationId.NormalizationEnabled, normalizationEnabled);
            await SetConfigurationAsync(ConfigurationId.IndoorBallType, indoorBallType);
            await SetConfigurationAsync(ConfigurationId.OutdoorBallType, outdoorBallType);
        })
            .GetAwaiter()
            .GetResult();

        Log.Collect.Info(
            $"Applied BriteTix KIT settings - Location: {location}, Normalization: {normalizationEnabled}, Indoor: {indoorBallType}, Outdoor: {outdoorBallType}");
    }

    /// <summary>
    /// A failure is logged and not thrown, so one rejected setting does not stop the others or the
    /// Arm.
    /// </summary>
    async Task SetConfigurationAsync(ConfigurationId id, object value)
    {
        try
        {
            await _device.SetConfiguration(id, value);
        }
        catch (Exception ex)
        {
            Log.Collect.Warn(ex, $"Failed to apply BriteTix KIT setting {id}");
        }
    }

    private static Location ToSdkLocation(BriteTixKitLocationSetting location)
    {
        // Any unlisted setting value is sent as OutdoorRightHand.
        return location switch
        {
            BriteTixKitLocationSetting.OutdoorLeftHand => Location.OutdoorLeftHand,
            BriteTixKitLocationSetting.OutdoorRightHand => Location.OutdoorRightHand,
            BriteTixKitLocationSetting.IndoorLeftHand => Location.IndoorLeftHand,
            BriteTixKitLocationSetting.IndoorRightHand => Location.IndoorRightHand,
            BriteTixKitLocationSetting.MonitorLeftHand => Location.MonitorLeftHand,
            BriteTixKitLocationSetting.MonitorRightHand => Location.MonitorRightHand,
            _ => Location.OutdoorRightHand,
        };
    }

    private static BallType ToSdkBallType(BriteTixKitBallTypeSetting ballType)
    {
        // Any unlisted setting value is sent as RcnBall.
        return ballType switch
        {
            BriteTixKitBallTypeSetting.Rubber => BallType.Rubber,
            BriteTixKitBallTypeSetting.RcnBall => BallType.RcnBall,
            BriteTixKitBallTypeSetting.Urethane => BallType.Urethane,
            _ => BallType.RcnBall,
        };
    }

    private static BriteTixKitLocationSetting FromSdkLocation(Location location)
    {
        // Unknown SDK values are logged and stored as OutdoorRightHand, so the host setting always
        // holds a valid value.
        return location switch
        {
            Location.OutdoorLeftHand => BriteTixKitLocationSetting.OutdoorLeftHand,
            Location.OutdoorRightHand => BriteTixKitLocationSetting.OutdoorRightHand,
            Location.IndoorLeftHand => BriteTixKitLocationSetting.IndoorLeftHand,
            Location.IndoorRightHand => BriteTixKitLocationSetting.IndoorRightHand,
            Location.MonitorLeftHand => BriteTixKitLocationSetting.MonitorLeftHand,
            Location.MonitorRightHand => BriteTixKitLocationSetting.MonitorRightHand,
            _ => LogUnknownAndDefault(location, BriteTixKitLocationSetting.OutdoorRightHand),
        };
    }

    private static BriteTixKitBallTypeSetting FromSdkBallType(BallType ballType)
    {
        return ballType switch
        {
            BallType.Rubber => BriteTixKitBallTypeSetting.Rubber,
            BallType.RcnBall => BriteTixKitBallTypeSetting.RcnBall,
            BallType.Urethane => BriteTixKitBallTypeSetting.Urethane,
            _ => LogUnknownAndDefault(ballType, BriteTixKitBallTypeSetting.RcnBall),
        };
    }

    /// <summary>
    /// A shared fallback for both enum conversions. It logs the value it did not recognise and
    /// returns the given default.
    /// </summary>
    private static T LogUnknownAndDefault<TEnum, T>(TEnum unknownValue, T defaultValue)
    {
        Log.Collect.Warn(
            $"Unrecognized BriteTix KIT SDK value {unknownValue} ({typeof(TEnum).Name}), " +
            $"defaulting to {defaultValue}");
        return defaultValue;
    }

    private void LogDeviceInformation()
    {
        try
        {
            var info = _device.DeviceInformation;
            if (info != null)
            {
                Log.Collect.Info(
                    $"Connected to BriteTix Kit - " +
                    $"S/N: {info.SerialNumber ?? "N/A"}, " +
                    $"Model: {info.ModelNumber ?? "N/A"}, " +
                    $"FW: {info.FirmwareVersion ?? "N/A"}, " +
                    $"SW: {info.SoftwareVersion ?? "N/A"}, " +
                    $"Radar: {info.RadarVersion ?? "N/A"}");
            }
        }
        catch (Exception ex)
        {
            // Non-critical - just info logging
            Log.Collect.Debug(ex, "Failed to retrieve BriteTix Kit device information");
        }
    }

    public void Disconnect()
    {
        // Mark this as a user-initiated disconnect
        _wasDisconnectedByUser = true;

        Task.Run(() => _device.Disconnect())
            .GetAwaiter()
            .GetResult();
    }

    public event Action<DisconnectReasonEnum>? Disconnected;

    public void Dispose()
    {
        // Repeat calls do nothing. The flag is set in finally, so a throwing first attempt is not
        // retried.
        if (_disposed)
        {
            return;
        }

        try
        {
            UnhookDevice(_device);
            this.DisconnectQuietly();
            this.Error.Dispose();
        }
        finally
        {
            _disposed = true;
        }
    }

    #region Device Event Handlers

    private void HookDevice(IDevice device)
    {
        Log.Collect.Debug($"BriteTix Kit hooking device events for {device.Id}");

        device.ShotEvent += this.DeviceOnShot;
        device.StateChangedEvent += this.DeviceOnStateChanged;
        device.ConfigurationChangedEvent += this.DeviceOnConfigurationChanged;
        device.BatteryStateChanged += this.DeviceOnBatteryStateChanged;
        device.PointCloudAvailableEvent += this.DeviceOnPointCloudAvailable;
        _isSubscribed = true;

        Log.Collect.Debug(
            $"BriteTix KIT device events hooked, " +
            $"current state: {device.State}");
    }

    private void UnhookDevice(IDevice device)
    {
        device.ShotEvent -= this.DeviceOnShot;
        device.StateChangedEvent -= this.DeviceOnStateChanged;
        device.ConfigurationChangedEvent -= this.DeviceOnConfigurationChanged;
        device.BatteryStateChanged -= this.DeviceOnBatteryStateChanged;
        device.PointCloudAvailableEvent -= this.DeviceOnPointCloudAvailable;
        _isSubscribed = false;
    }

    private void DeviceOnStateChanged(object sender, StateChangedEventArgs e)
    {
        // The state name is kept as text, and the comparisons with "NotReady" elsewhere depend on
        // the enum member's name.
        _lastDeviceState = e.State.ToString();

        if (e.State == State.NotReady)
        {
            // Track when NotReady started for idle-based sleep detection
            _notReadySince ??= DateTime.UtcNow;
            this.ScheduleSleepDetection();
        }
        else
        {
            // Any other state ends the idle spell and any pending wake.
            _notReadySince = null;
            _wakeRequested = false;
        }

        this.UpdateSensorState();

        Log.Collect.Debug($"BriteTix KIT state changed: {e.State}");

        // Handle tracking completion - if the device goes to NotReady after tracking,
        // mark tracking as complete (if no trajectory fetch is pending)
        if (e.State == State.NotReady)
        {
            // The tracker is set to Tracking only by a BallHit shot. While a trajectory fetch owns
            // the flag, its finally block sets TrackComplete instead, so the result does not
            // arrive before the trajectory.
            if (TrackerState?.StateString == "Tracking" && _trajectoryFetchInProgress == 0)
            {
                TrackerState = new TrackerState("TrackComplete");
            }
        }

        // Handle disconnection
        if (e.State != State.Disconnected)
        {
            return;
        }

        // A Disconnect call sets the flag first, so its own Disconnected state is reported as
        // DisconnectByUser. Connect clears the flag again.
        var disconnectReason = _wasDisconnectedByUser
            ? DisconnectReasonEnum.DisconnectByUser
            : DisconnectReasonEnum.ConnectionLost;

        Disconnected?.Invoke(disconnectReason);
    }

    /// <summary>
    /// Background detection for device sleep mode. The BriteTix KIT has no
    /// explicit "sleeping" state event — it just stops advertising after idle.
    /// This starts a timer when NotReady is entered, and if the device is
    /// still NotReady after <see cref="SleepDetectionThreshold"/>, updates
    /// the UI to show "Sleeping" so the user knows to wake it.
    /// The existing Disarm/Arm flow then wakes the device naturally.
    /// </summary>
    private async void ScheduleSleepDetection()
    {
        // Captures the start of this NotReady spell. If the same value is still there after the
        // delay, no other state arrived in between, because any other state clears it and a new
        // spell stores a new time.
        var threshold = _notReadySince!.Value;
        // Returns to a thread-pool thread, so the check below and UpdateSensorState can run off
        // the device event thread.
        await Task.Delay(SleepDetectionThreshold).ConfigureAwait(false);

        // Only transition to Sleeping if we're still idle.
        // If _wakeRequested is true, we wrote Active but the device hasn't
        // confirmed it woke up yet — don't overwrite the "Waking Up" state.
        if (_notReadySince == threshold &&
            _lastDeviceState == "NotReady" &&
            !_wakeRequested)
        {
            Log.Collect.Info(
                $"BriteTix KIT appears to be sleeping (NotReady for >{SleepDetectionThreshold.TotalSeconds}s)");
            this.UpdateSensorState();
        }
    }

    /// <summary>
    /// Keeps host settings equal to changes made on the device. Other ids, or values of an
    /// unexpected type, are ignored.
    /// </summary>
    private void DeviceOnConfigurationChanged(object sender, ConfigurationChangedEventArgs e)
    {
        Log.Collect.Debug(
            $"BriteTix KIT configuration changed: {e.Id} = {e.Value}");

        // Sync host settings if device config changes
        switch (e.Id)
        {
            case ConfigurationId.Location:
                if (e.Value is Location loc)
                {
                    _settings.BriteTixKit.Location =
                        FromSdkLocation(loc);
                }

                break;

            case ConfigurationId.NormalizationEnabled:
                if (e.Value is bool norm)
                {
                    _settings.BriteTixKit.NormalizationEnabled = norm;
                }

                break;

            case ConfigurationId.IndoorBallType:
                if (e.Value is BallType indoorBall)
                {
                    _settings.BriteTixKit.IndoorBallType =
                        FromSdkBallType(indoorBall);
                }

                break;

            case ConfigurationId.OutdoorBallType:
                if (e.Value is BallType outdoorBall)
                {
                    _settings.BriteTixKit.OutdoorBallType =
                        FromSdkBallType(outdoorBall);
                }

                break;
        }
    }

    private void DeviceOnBatteryStateChanged(object sender, BatteryStateChangedEventArgs e)
    {
        try
        {
            var batteryState = e.BatteryState;
            _batteryLevel = batteryState.Level;
            _batteryCharging = batteryState.IsCharging;
            _batteryStatus = batteryState.Status;

            Log.Collect.Debug(
                $"BriteTix KIT battery update - Level: {batteryState.Level}%, " +
                $"Charging: {batteryState.IsCharging}, Status: {batteryState.Status}");

            // Update sensor state whenever battery changes
            this.UpdateSensorState();
        }
        catch (Exception ex)
        {
            // Log but don't fail - battery info should not break the application
            Log.Collect.Debug(ex, "Error processing BriteTix KIT battery state change");
        }
    }

    #endregion
    #region Shot Data Parsing

    /// <summary>
    /// Every shot event replaces the launch and stroke data and becomes the shot waiting for a
    /// trajectory. An Invalid-type event marks the shot as finished.
    /// </summary>
    private void DeviceOnShot(object sender, ShotEventArgs e)
    {
        try
        {
            var shot = e.Shot;

            Log.Collect.Debug(
                $"BriteTix KIT shot received - Id: {shot.Id}, Type: {e.Type}");

            OnRawDataReceived?.Invoke(
                $"Shot: {shot.Id}, Type: {e.Type}");

            // Detect ball hit immediately (when device is tracking)
            if (e.Type == ShotType.BallHit)
            {
                TrackerState = new TrackerState("Tracking");
            }

            // Process immediately on shot receipt
            LaunchData = BriteTixKitDataParser.ParseLaunchData(shot);
            // Parsed first without a trajectory. If a matching point cloud arrives later, the
            // stroke data is replaced.
            StrokeData = BriteTixKitDataParser.ParseStrokeData(shot, null);

            // Store shot for potential trajectory fetch
            _pendingTrajectoryShot = shot;

            // When shot is complete (Invalid type), record to debug file
            if (e.Type == ShotType.Invalid)
            {
                // Saves the shot without a trajectory. A later point cloud fetch writes a second
                // file that includes it.
                DebugRecordShotIfEnabled(shot);
            }
        }
        catch (Exception ex)
        {
            Log.Collect.Error(ex, "Error processing BriteTix KIT shot data");
        }
    }

    private void DeviceOnPointCloudAvailable(
        object sender,
        PointCloudAvailableEventArgs e)
    {
        var shot = _pendingTrajectoryShot;
        // Only the most recent shot can receive a trajectory. Point clouds for older shots are
        // dropped.
        if (shot is null || shot.Id != e.ShotId)
        {
            Log.Collect.Debug(
                $"PointCloud available for shot {e.ShotId} but no matching pending shot");
            return;
        }

        // Use Interlocked to ensure only one fetch runs at a time
        var fetchOwner = Interlocked.CompareExchange(
            ref _trajectoryFetchInProgress,
            1,
            0);
        // CompareExchange returns the earlier value. 0 means this call took the flag and must
        // start the fetch, and the fetch's finally block releases it. Anything else means a fetch
        // is already running, so this point cloud is dropped.
        if (fetchOwner != 0)
        {
            // Another fetch is already in progress, skip this one
            return;
        }

        _ = this.FetchAndApplyTrajectoryAsync(shot, e.ShotId);
    }

    private async Task FetchAndApplyTrajectoryAsync(Shot shot, string shotId)
    {
        try
        {
            // Skip if we've already determined the device doesn't have PointCloud license
            if (_isPointCloudAuthorized == false)
            {
                // This is set to false only by the licence catch below, and nothing resets it.
                // Once a device reports no licence, this receiver stops trying for every later
                // shot.
                Log.Collect.Debug(
                    $"PointCloud not authorized, skipping fetch for shot {shotId}");
                return;
            }

            Log.Collect.Debug($"Fetching PointCloud for shot {shotId}");

            var pointCloud = await _device
                .GetPointCloud(shotId)
                .ConfigureAwait(false);

            if (pointCloud?.Points is null || pointCloud.Points.Count == 0)
            {
                Log.Collect.Debug(
                    $"PointCloud for shot {shotId} is empty or null");
                // An empty point cloud still counts as licensed. The stroke data parsed from the
                // shot alone is kept.
                _isPointCloudAuthorized = true;
                return;
            }

            Log.Collect.Info(
                $"Received PointCloud with {pointCloud.Points.Count} points for shot {shotId}");

            _isPointCloudAuthorized = true;

            // Re-parse with trajectory data included
            var strokeData = BriteTixKitDataParser.ParseStrokeData(shot, pointCloud);
            StrokeData = strokeData;

            // Update debug recording with trajectory data
            DebugRecordShotIfEnabled(shot, pointCloud);
        }
        catch (Exception ex) when (ex.GetType().Name.Contains("Unauthorized", StringComparison.OrdinalIgnoreCase) ||
                                    ex.GetType().Name.Contains("Authorized", StringComparison.OrdinalIgnoreCase) ||
                                    ex.Message.Contains("authorized", StringComparison.OrdinalIgnoreCase) ||
                                    ex.Message.Contains("license", StringComparison.OrdinalIgnoreCase))
        {
            // Unlicensed device - trajectory data not available
            Log.Collect.Debug(
                ex,
                "PointCloud not authorized - trajectory data requires additional license");
            // Later fetches return early because of this flag.
            _isPointCloudAuthorized = false;
        }
        catch (Exception ex)
        {
            Log.Collect.Warn(
                ex,
                $"Failed to fetch PointCloud for shot {shotId}");
        }
        finally
        {
            // Cleared before the flag is released, so a repeat notice for the same shot finds no
            // pending shot and does not fetch again. The finally block always marks TrackComplete,
            // even after a failure or an unlicensed result.
            _pendingTrajectoryShot = null;
            Interlocked.Exchange(ref _trajectoryFetchInProgress, 0);

            // Mark tracking as complete now that trajectory has been processed
            TrackerState = new TrackerState("TrackComplete");
        }
    }

    private void DebugRecordShotIfEnabled(Shot shot, PointCloud? pointCloud = null)
    {
        if (!DebugRecordingEnabled)
        {
            return;
        }

        // An empty directory setting is reset to the default before the file path is built.
        if (string.IsNullOrEmpty(DebugRecordingDirectory))
        {
            DebugRecordingDirectory = DefaultDebugRecordingDirectory;
        }

        try
        {
            var shotData = CreateShotData(shot, pointCloud);
            var shotNumber = Interlocked.Increment(ref _recordedShotCount);
            // The timestamp is local time to the second. The counter keeps names distinct within
            // one second, so the seventh recording ends in _007.json.
            var fileName = $"shot_{DateTime.Now:yyyyMMdd_HHmmss}_{shotNumber:D3}.json";
            var filePath = Path.Combine(DebugRecordingDirectory, fileName);

            shotData.SaveToFile(filePath);

            Log.Collect.Info($"Recorded shot to {filePath}");
            OnDebugShotRecorded?.Invoke(filePath);
        }
        catch (Exception ex)
        {
            Log.Collect.Warn(ex, "Failed to record shot data");
        }
    }

    public static BriteTixKitShotData CreateShotData(Shot shot, PointCloud? pointCloud = null)
    {
        var shotData = new BriteTixKitShotData
        {
            RecordedAt = DateTime.UtcNow,
            ShotId = shot.Id,
            ClubSpeed = shot.ClubSpeed,
            BallSpeed = shot.BallSpeed,
            SmashFactor = shot.SmashFactor,
            LaunchAngle = shot.VerticalLaunchAngle,
            LaunchDirection = shot.HorizontalLaunchAngle,
            SpinRate = shot.SpinRate,
            SpinAxis = shot.SpinAxis,
            AttackAngle = shot.AttackAngle,
            ClubPath = shot.ClubPath,
            FaceAngle = shot.FaceAngle,
            CarryDistance = shot.CarryDistance,
            TotalDistance = shot.TotalDistance,
            Side = shot.Side,
            SideTotal = shot.SideTotal
        };

        // Include trajectory/point cloud data if available
        var points = pointCloud?.Points;
        // A null or empty point cloud leaves Trajectory unset.
        if (points is not null && points.Count > 0)
        {
            shotData.Trajectory = new List<BriteTixKitShotData.TrajectoryPoint>(
                pointCloud!.Points.Count);

            foreach (var point in pointCloud.Points)
            {
                shotData.Trajectory.Add(
                    new BriteTixKitShotData.TrajectoryPoint
                    {
                        Offset = point.Offset,
                        X = point.X,
                        Y = point.Y,
                        Z = point.Z
                    });
            }
        }

        return shotData;
    }

    /// <summary>
    /// Builds the display string from the last device state and the battery state, for example
    /// "Sleeping | Battery: 42% (Charging) [Low]".
    /// </summary>
    private void UpdateSensorState()
    {
        var state = _lastDeviceState;

        // Map internal device states to user-facing states
        if (_lastDeviceState == "NotReady")
        {
            // Waking Up takes priority over Sleeping while a wake written by Arm is still
            // unconfirmed.
            if (_wakeRequested)
            {
                state = "Waking Up";
            }
            else if (_notReadySince.HasValue &&
                     DateTime.UtcNow - _notReadySince.Value > SleepDetectionThreshold)
            {
                state = "Sleeping";
            }
        }

        var batteryInfo = this.FormatBatteryInfo();

        if (!string.IsNullOrEmpty(batteryInfo))
        {
            state += $" | {batteryInfo}";
        }

        SensorState = new SensorState()
        {
            StateString = state
        };
    }

    private string FormatBatteryInfo()
    {
        // No battery event yet, so no battery text is added.
        if (_batteryLevel is null)
        {
            return string.Empty;
        }

        var chargingText = _batteryCharging == true ? " (Charging)" : string.Empty;
        var statusText = _batteryStatus switch
        {
            BatteryStatus.Low => " [Low]",
            BatteryStatus.Critical => " [Critical]",
            BatteryStatus.ChargeWarning => " [Charge Warning]",
            BatteryStatus.ChargeError => " [Charge Error]",
            _ => string.Empty
        };

        return $"Battery: {_batteryLevel}%{chargingText}{statusText}";
    }

    #endregion

    async Task DisconnectQuietly()
    {
        try
        {
            await _device.Disconnect()
                .ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            Log.Collect.Debug(ex,
                "Error during BriteTix KIT receiver disposal");
        }
    }
}
