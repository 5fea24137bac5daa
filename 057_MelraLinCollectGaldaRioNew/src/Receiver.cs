/*
 * Adapts a GolfIntfManager to the launch-monitor receiver contract. The constructor attaches seven
 * handlers to the manager's events, and Dispose detaches the same seven once; Connect, Arm,
 * Disarm, FakeTrigger and UploadSampleFile pass through to the manager. A finished golf result is
 * parsed into launch data, stroke conditions and stroke data, and tracking start and finish move
 * TrackerState, each setter raising its matching event. A successful sample upload turns on
 * reprocess and single-shot mode, and a parsed reprocessed file writes its recorded conditions
 * back into the manager.
 */
using System;
using System.Diagnostics;
using MelraLin.Collect.Core.LaunchMonitor;
using MelraLin.Collect.GaldaRioNew.GolfIntfLib.GaldaRio.Golf;
using MelraLin.Collect.GaldaRioNew.GolfIntfLib.GaldaRio.GolfIntf;
using MelraLin.Collect.GaldaRioNew.GolfIntfLib.GaldaRio.Sport;
using MelraLin.Collect.GaldaRioNew.GolfIntfLib.GaldaRio.SportIntf;
using MotionCatalyst.Logging;

namespace MelraLin.Collect.GaldaRioNew;

/// <inheritdoc />
public sealed class Receiver : ILaunchMonitorReceiver
{
    /// <summary>
    /// Supplies the host address, port and name that Connect uses.
    /// </summary>
    private readonly GaldaRioDeviceInfo _deviceInfo;
    /// <summary>
    /// Receiver subscribes to this manager's events and drives it; Dispose only detaches handlers
    /// and does not close the connection.
    /// </summary>
    private readonly GolfIntfManager _sdk;

    /// <summary>
    /// Set by Dispose so that a second call returns at once instead of detaching the handlers
    /// again.
    /// </summary>
    private bool _isDisposed;
    private LaunchData _launchData;
    private SensorState _sensorState;
    private StrokeConditions _strokeConditions;
    private StrokeData _strokeData;
    private TrackerState _trackerState;

    public LaunchMonitorAddress Address { get; set; }

    public LaunchMonitorMetadata Metadata { get; }

    public LaunchMonitorIdentifier Identifier { get; set; }

    public Receiver(
        GolfIntfManager sdk,
        LaunchMonitorAddress address,
        LaunchMonitorIdentifier identifier,
        GaldaRioDeviceInfo deviceInfo,
        LaunchMonitorMetadata metadata)
    {
        _sdk = sdk;
        Address = address;
        Identifier = identifier;
        Metadata = metadata;
        _deviceInfo = deviceInfo;

        // The manager holds references to these handlers, and through them to this receiver, until
        // Dispose detaches them; until then results keep updating the properties.
        _sdk.OnGolfResultEvent += DeviceOnGolfResult;
        _sdk.OnGolfPartialResultEvent += DevicePartialResult;
        _sdk.OnRadarBeginTrackingEvent += DeviceOnRadarBeginTracking;
        _sdk.OnRadarStatusChangedEvent += DeviceOnRadarStatusChanged;
        _sdk.OnRadarSampleFileUploadCompleteEvent += DeviceOnRadarSampleFileUploadComplete;
        _sdk.OnRadarSampleFileUploadProgressEvent += DeviceOnRadarSampleFileUploadProgress;
        _sdk.OnGolfReprocessedFileParsedEvent += DeviceOnGolfReprocessedFileParsed;
    }

    public void Arm()
    {
        // Logs the target-armed state as it was before the change.
        Log.Collect.Trace($"Arming device: {_sdk.SerialNumber()}. Target armed is: {_sdk.TargetArmed()}");
        _sdk.SetTargetArmed(true);
    }

    public void Connect()
    {
        // Any exception from opening the TCP connection is logged as a warning and swallowed, so
        // the caller gets no error and learns the outcome only from later status events.
        try
        {
            _sdk.OpenTcpConnection(_deviceInfo.HostIp, _deviceInfo.Port);
            Log.Collect.Info($"Connected to:{_deviceInfo.Name} on {_deviceInfo.HostIp}: {_deviceInfo.Port}");
        }
        catch (Exception ex)
        {
            Log.Collect.Warn(ex, "Failed to find any TCP devices.. Check firewall settings");
        }
    }

    public void Disarm()
    {
        Log.Collect.Trace($"Disarming device: {_sdk.SerialNumber()}. Target armed is: {_sdk.TargetArmed()}");
        _sdk.SetTargetArmed(false);
    }

    public void Disconnect()
    {
        _sdk.CloseConnection();
        Log.Collect.Info("Closed connection to device");
    }

    public void Dispose()
    {
        if (_isDisposed == true) return;
        try
        {
            _sdk.OnGolfResultEvent -= DeviceOnGolfResult;
            _sdk.OnRadarStatusChangedEvent -= DeviceOnRadarStatusChanged;
            _sdk.OnGolfPartialResultEvent -= DevicePartialResult;
            _sdk.OnRadarBeginTrackingEvent -= DeviceOnRadarBeginTracking;
            _sdk.OnRadarSampleFileUploadCompleteEvent -= DeviceOnRadarSampleFileUploadComplete;
            _sdk.OnGolfReprocessedFileParsedEvent -= DeviceOnGolfReprocessedFileParsed;
            _sdk.OnRadarSampleFileUploadProgressEvent -= DeviceOnRadarSampleFileUploadProgress;
        }
        finally
        {
            // Set in finally so that even if a detach throws, the receiver counts as disposed and
            // later calls do not retry.
            _isDisposed = true;
        }
    }

    public void FakeTrigger()
    {
        Log.Collect.Debug("Attempting to fake trigger");
        // Arms the target first when it is not armed, so a fake trigger also works straight after
        // Disarm.
        if (_sdk.TargetArmed() == false)
        {
            Log.Collect.Debug("Device was not armed, arming..");
            _sdk.SetTargetArmed(true);
        }
        _sdk.FakeTrigger(4096);
    }

    public void UploadSampleFile(string fileName)
    {
        Log.Collect.Debug($"Uploading sample {fileName}");
        // Completion arrives through DeviceOnRadarSampleFileUploadComplete, which switches on
        // reprocess and single-shot mode only when the upload succeeded.
        _sdk.UploadSampleFile(fileName);
    }

    /// <summary>
    /// Writes each condition reported for a parsed reprocessed file back into the manager that
    /// raised the event, so the manager's settings match the file's recorded values.
    /// </summary>
    private static void DeviceOnGolfReprocessedFileParsed(
        GolfIntfManager golfIntfManager, 
        int processingMode,
        float sensorToTeeDistance, 
        float teeSurfaceHeight, 
        float airPressureBar, 
        float temperatureDegC,
        float relativeHumidityPercentage, 
        float windSpeed, 
        float windDirectionAzimDeg, 
        int clubType, 
        bool allowSlowClubSpeed,
        bool noOutdoorDirectSpinProcess, 
        bool rangeBall, 
        int ballType, 
        float landingHeight, 
        float driverTeeHeight,
        float targetRotationDeg)
    {
        golfIntfManager.SetSensorToTeeDistance(sensorToTeeDistance);
        golfIntfManager.SetTeeSurfaceHeight(teeSurfaceHeight);
        golfIntfManager.SetAirPressureBar(airPressureBar);
        golfIntfManager.SetTemperatureDegC(temperatureDegC);
        golfIntfManager.SetRelativeHumidityPercentage(relativeHumidityPercentage);
        golfIntfManager.SetWindSpeed(windSpeed);
        golfIntfManager.SetWindDirectionAzimDeg(windDirectionAzimDeg);
        // A negative club type, for example -1, leaves the manager's current club setting as it
        // is; 0 and up are applied.
        if (clubType > -1)
        {
            golfIntfManager.SetClubType(clubType);
        }
        golfIntfManager.SetAllowSlowClubSpeed(allowSlowClubSpeed);
        golfIntfManager.SetNoOutdoorDirectSpinProcess(noOutdoorDirectSpinProcess);
        golfIntfManager.SetRangeBalls(rangeBall);
        golfIntfManager.SetBallType(ballType);
        golfIntfManager.SetLandingHeight(landingHeight);
        golfIntfManager.SetDriverTeeHeight(driverTeeHeight);
        golfIntfManager.SetTargetRotationDeg(targetRotationDeg);
    }

    private static void DeviceOnRadarSampleFileUploadComplete(SportIntfManager sportIntfManager, bool successful)
    {
        Log.Collect.Debug($"File sample upload complete:{successful}");
        if (successful)
        {
            // A failed upload changes no settings.
            SetUpFakeTriggerConditions(sportIntfManager);
        }
    }

    private static void DevicePartialResult(GolfIntfManager golfIntfManager, GolfPartialResult golfPartialResult)
    {
        // Partial results are only logged; no property changes until the full result arrives.
        Log.Collect.Trace($"Received partial result:{golfPartialResult}");
    }

    private static void SetUpFakeTriggerConditions(SportIntfManager sdk)
    {
        // Both flags are read back after being set, so the log shows what the SDK reports rather
        // than what was requested.
        sdk.SetReprocess(true);
        sdk.SetSingleShotMode(true);
        Log.Collect.Debug($"Reprocess: {sdk.Reprocess()}");
        Log.Collect.Debug($"Single Shot Mode:{sdk.SingleShotMode()}");
    }
    /// <summary>
    /// Sets launch data, stroke conditions, stroke data, then tracker state, so a listener reacting
    /// to TrackComplete finds all three data properties already updated; each setter raises its own
    /// event as it runs.
    /// </summary>
    private void DeviceOnGolfResult(GolfIntfManager golfIntfManager, GolfResult golfResult)
    {
        Log.Collect.Trace("GolfResult:");
        var strGolfResult = GolfResultHelper.GolfResultToString(golfResult);
        Log.Collect.Trace($"{strGolfResult}");

        LaunchData = GaldaRioNewDataParser.ParseLaunchData(golfResult);
        // Conditions are read from the receiver's own manager, not from the event argument or the
        // result.
        StrokeConditions =  GaldaRioNewDataParser.ParseStrokeConditions(_sdk);
        StrokeData = GaldaRioNewDataParser.ParseStrokeData(golfResult);
        // Whether OnTrackerStateChanged fires depends on the setter's == comparison with the
        // current state.
        TrackerState = new TrackerState("TrackComplete");
    }

    private void DeviceOnRadarBeginTracking(SportIntfManager sportIntfManager, BeginTracking beginTracking)
    {
        Log.Collect.Debug($"Tracking begun. Trigger Type: {beginTracking.TriggerType}. Trigger time: {beginTracking.TriggerDateTime}");

        // Marks the start of a shot; DeviceOnGolfResult later replaces this with TrackComplete.
        TrackerState = new TrackerState("Tracking");
    }

    private void DeviceOnRadarSampleFileUploadProgress(SportIntfManager sportIntfManager, uint channel,
    uint numChannels, uint samples, uint numSamples)
    {
        Log.Collect.Trace($"Upload progress: Channel {channel}, Samples: {samples}");
    }

    private void DeviceOnRadarStatusChanged(SportIntfManager sportIntfManager, Status status)
    {
        // Only the four I/O states are mapped; any other value throws ArgumentOutOfRangeException
        // out of this handler before anything is logged.
        var deviceStatus = status.IoStatus switch
        {
            IoStatusEnum.IosOpening => "Opening",
            IoStatusEnum.IosOpened =>  "Opened",
            IoStatusEnum.IosClosing => "Closing",
            IoStatusEnum.IosClosed => "Closed",
            _ => throw new ArgumentOutOfRangeException()
        };
        Log.Collect.Info($"Device Status Changed: {deviceStatus}");
    }
    
    public event Action<DisconnectReasonEnum> Disconnected;

    public event Action OnLaunchData;
    
    public event Action<string> OnRawDataReceived;

    public event Action OnSensorStateChanged;

    public event Action OnStrokeConditionsChanged;

    public event Action OnStrokeData;
    
    public event Action OnTrackerStateChanged;
    
    /// <summary>
    /// LaunchData, StrokeData and TrackerState skip their event when == reports the new value equal
    /// to the current one; SensorState and StrokeConditions raise theirs on every assignment.
    /// </summary>
    public LaunchData LaunchData
    {
        get => _launchData;
        private set
        {
            if (_launchData == value) return;
            _launchData = value;
            OnLaunchData?.Invoke();
        }
    }

    public SensorState SensorState
    {
        get => _sensorState;
        private set
        {
            _sensorState = value;
            OnSensorStateChanged?.Invoke();
        }
    }

    public StrokeConditions StrokeConditions
    {
        get => _strokeConditions;
        private set
        {
            _strokeConditions = value;
            OnStrokeConditionsChanged?.Invoke();
        }
    }
    
    public StrokeData StrokeData
    {
        get => _strokeData;
        private set
        {
            if (_strokeData == value) return;
            _strokeData = value;
            OnStrokeData?.Invoke();
        }
    }
    
    public TrackerState TrackerState
    {
        get => _trackerState;
        private set
        {
            if (_trackerState == value) return;
            _trackerState = value;
            OnTrackerStateChanged?.Invoke();
        }
    }
}
