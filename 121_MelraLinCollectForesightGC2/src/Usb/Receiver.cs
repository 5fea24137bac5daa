/*
 * Turns native SDK simulator events for one launch-monitor index into stroke data. The receiver
 * subscribes to the connectivity service's SdkEvent, ignores events whose index differs from the
 * one derived from its address, and caches the latest shot, spin and HMT data under a lock. Each
 * shot starts a one-shot five-second timer. When it elapses, HandleTrackComplete takes a snapshot
 * of the cache, reads the ball trajectory, publishes StrokeData and moves the tracker state to
 * TrackComplete. Every payload is also raised as JSON through OnRawDataReceived.
 */
using System.Timers;
using MelraLin.Collect.Core.LaunchMonitor;
using MelraLin.Utils.Types.Extensions;
using MotionCatalyst.Logging;
using Newtonsoft.Json;

namespace MelraLin.Collect.ForesightGC2.Usb;

public sealed class Receiver : ILaunchMonitorReceiver
{
    /// <summary>
    /// How long the receiver waits after a shot for spin and HMT data before completing it; each
    /// new shot restarts the wait.
    /// </summary>
    private static readonly TimeSpan ExtraDataTimeout = TimeSpan.FromSeconds(5);

    /// <summary>
    /// Trajectory sampling step in seconds; with 20 s of flight, the buffer holds 20 / 0.01 = 2000
    /// positions.
    /// </summary>
    private const double TimeStep = 0.01;

    private readonly ConnectivityService _connectivityService;

    /// <summary>
    /// AutoReset is false, so each Start produces at most one Elapsed.
    /// </summary>
    private readonly System.Timers.Timer _presentDataIfReadyTimer;
    private readonly int _sdkIndex;
    /// <summary>
    /// Guards the cached data, the timer restarts and disposal, because Elapsed runs on a
    /// thread-pool thread while SDK events arrive through the service.
    /// </summary>
    private readonly Lock _syncRoot = new();

    private bool _isDisposed;

    // The ID of the last shot for which the event was fired.
    private int _lastFiredShotId = -2;

    // The "best known" state of the corresponding data.

    private HeadMeasurementData _lastHmtData = new(-1, 0);
    /// <summary>
    /// Spin and HMT data are never reset between shots, so a completed shot uses the most recent
    /// values received, whichever shot they came from.
    /// </summary>
    private SpinData _lastSpinData = new (-1, 0);
    private ShotData _shotInProgress = new(-1, 0);
    private StrokeData? _strokeData;
    private TrackerState _trackerState = new();

    public Receiver(
        ConnectivityService connectivityService,
        LaunchMonitorIdentifier identifier,
        LaunchMonitorAddress address,
        LaunchMonitorMetadata metadata
    )
    {
        _connectivityService = connectivityService ?? throw new ArgumentNullException(nameof(connectivityService));
        Identifier = identifier;
        Address = address;
        Metadata = metadata;

        // Events whose LMIndex differs from this index are ignored.
        _sdkIndex = ConnectivityService.AddressToIndex(address);

        _presentDataIfReadyTimer = new System.Timers.Timer
        {
            Interval = ExtraDataTimeout.TotalMilliseconds,
            AutoReset = false,
        };
        _presentDataIfReadyTimer.Elapsed += TimedOutWaitingForPresentDataIfReady;

        // The subscription keeps this receiver reachable from the service until Dispose removes
        // it.
        connectivityService.SdkEvent += HandleSdkEvent;
    }

    /// <inheritdoc />
    public event Action? OnLaunchData;

    /// <inheritdoc />
    public event Action<string>? OnRawDataReceived;

    /// <inheritdoc />
    public event Action? OnSensorStateChanged;

    /// <inheritdoc />
    public event Action? OnStrokeConditionsChanged;

    /// <inheritdoc />
    public event Action? OnStrokeData;

    /// <inheritdoc />
    public event Action? OnTrackerStateChanged;

    public LaunchMonitorAddress Address { get; }
    public LaunchMonitorMetadata Metadata { get; }

    public void Arm()
    {
        // The no-op is fine.
    }

    public void Disarm()
    {
        // The no-op is fine.
    }

    public LaunchMonitorIdentifier Identifier { get; }
    /// <summary>
    /// These three are always null, and their change events are never raised by this class.
    /// </summary>
    public LaunchData? LaunchData => null;
    public SensorState? SensorState => null;
    public StrokeConditions? StrokeConditions => null;

    public StrokeData? StrokeData
    {
        get => _strokeData;
        private set
        {
            // Values that compare equal under == raise nothing, so only a new value fires
            // OnStrokeData.
            if (_strokeData == value)
                return;

            _strokeData = value;
            OnStrokeData?.Invoke();
        }
    }

    public TrackerState TrackerState
    {
        get => _trackerState;
        private set
        {
            // Each distinct state raises OnTrackerStateChanged once; a shot therefore raises
            // ClubDetected and then Tracking, unless the state already equals the value being set.
            if (_trackerState == value)
                return;
            _trackerState = value;
            OnTrackerStateChanged?.Invoke();
        }
    }

    public void Connect()
    {
        // The no-op is fine.
    }

    public void Disconnect()
    {
        // The no-op is fine.
    }

    /// <inheritdoc />
    public event Action<DisconnectReasonEnum>? Disconnected;

    public void Dispose()
    {
        lock (_syncRoot)
        {
            if (_isDisposed)
                return;

            // Unsubscribing first stops new SDK events from reaching a receiver that is being torn
            // down.
            _connectivityService.SdkEvent -= HandleSdkEvent;
            _presentDataIfReadyTimer.Dispose();

            _isDisposed = true;
        }
    }

    /// <summary>
    /// Reads the flight from time 0 at TimeStep spacing into a 2000-slot buffer and converts it
    /// through the helper.
    /// </summary>
    private static IReadOnlyList<BallTrajectoryPoint> GetBallTrajectoryForLastShotFromUsbDevice()
    {
        try
        {
            // The simulator can only give 20s of data.
            var lengthOfFlightOfTheBall = new TimeSpan(hours: 0, minutes: 0, seconds: 20);

            // The initial state is the ball, before impact.
            var positions = new ForesightUsbDeviceSdk.BallPosition[Convert.ToInt32(lengthOfFlightOfTheBall.TotalSeconds / TimeStep)];
            var total = 0;

            // Ask the device to give us the initial flight of the ball (will do nothing if data is not available).
            ForesightUsbDeviceSdk.GetBallFlightSegment(0, (float)TimeStep, positions, ref total);

            // Embed the 'Positions' filed of the result in the format that this interface wants.
            return ForesightDataHelper.GetBallTrajectoryUntilImpactFromDeviceSdk(positions);
        }
        catch (Exception ex)
        {
            // A failure becomes an empty trajectory, so HandleTrackComplete still publishes stroke
            // data.
            Log.Collect.Error(ex, "Error calculating ball trajectory.");
            return [];
        }
    }

    /// <summary>
    /// Parses the payload only for the four handled event IDs, and returns before any state change
    /// when the event belongs to another index.
    /// </summary>
    private void HandleSdkEvent(ForesightUsbDeviceSdk.SimulatorEventId simulatorEventId, IntPtr pEventInfo)
    {
        switch (simulatorEventId)
        {
            case ForesightUsbDeviceSdk.SimulatorEventId.ShotReceived:
                {
                    var shotInfo = ForesightUsbDeviceSdk.ParseShotReceived(pEventInfo);
                    if (shotInfo.LMIndex != _sdkIndex)
                        return;
                    LaunchMonitorShotReceived(shotInfo);
                    break;
                }

            case ForesightUsbDeviceSdk.SimulatorEventId.SpinReceived:
                {
                    var spinInfo = ForesightUsbDeviceSdk.ParseSpinReceived(pEventInfo);
                    if (spinInfo.LMIndex != _sdkIndex)
                        return;
                    LaunchMonitorSpinReceived(spinInfo);
                    break;
                }

            case ForesightUsbDeviceSdk.SimulatorEventId.ScreenImpact:
                {
                    var impactInfo = ForesightUsbDeviceSdk.ParseImpactReceived(pEventInfo);
                    if (impactInfo.LMIndex != _sdkIndex)
                        return;
                    LaunchMonitorScreenImpactReceived(impactInfo);
                    break;
                }

            case ForesightUsbDeviceSdk.SimulatorEventId.HmtDataReceived:
                {
                    var hmtData = ForesightUsbDeviceSdk.ParseHmtReceived(pEventInfo);
                    if (hmtData.LMIndex != _sdkIndex)
                        return;
                    LaunchMonitorHmtDataReceived(hmtData);
                    break;
                }
        }
    }

    /// <summary>
    /// Takes a snapshot of the cache and marks the shot as fired under the lock, then does the slow
    /// SDK read outside it. If the timer elapses again while shot 7 is still in progress, oldShotId
    /// is 7 and nothing is published.
    /// </summary>
    private void HandleTrackComplete()
    {
        ShotData shotDataToUse;
        int oldShotId;
        SpinData spinDataToUse;
        HeadMeasurementData hmtDataToUse;

        lock (_syncRoot)
        {
            Log.Collect.Debug(".");
            _presentDataIfReadyTimer.Stop();
            shotDataToUse = _shotInProgress;
            oldShotId = _lastFiredShotId;
            spinDataToUse = _lastSpinData;
            hmtDataToUse = _lastHmtData;
            _lastFiredShotId = shotDataToUse.ShotID;
        }

        var shotId = shotDataToUse.ShotID;

        if (shotId == oldShotId)
        {
            Log.Collect.Warn("Shot id == Last Shot Id. This should not happen.");
            return;
        }

        // Read after the lock is released, so it reflects whatever shot the SDK holds at that
        // moment.
        var trajectory = GetBallTrajectoryForLastShotFromUsbDevice();

        StrokeData = ForesightDataHelper.GetStrokeData(
            shotId,
            shotDataToUse,
            spinDataToUse,
            hmtDataToUse,
            trajectory,
            lastSimulatorShotFileData: null);

        // Set after StrokeData, so listeners to the state change already see the new stroke.
        TrackerState = new TrackerState("TrackComplete");
    }

    private void LaunchMonitorHmtDataReceived(ForesightUsbDeviceSdk.FS_HMT_DATA hmtData)
    {
        Log.Collect.Debug($"HMT data received. Shot ID [{hmtData.ShotID}].");

        // Only the assignment is locked; serialization and raising happen outside the lock.
        lock (_syncRoot)
            _lastHmtData = new HeadMeasurementData(hmtData);
        RaiseOnRawDataReceived(JsonConvert.SerializeObject(hmtData));
    }

    /// <summary>
    ///     Raised when a ball is hit and data can be received.
    /// </summary>
    private void LaunchMonitorShotReceived(ForesightUsbDeviceSdk.ShotData shotInfo)
    {
        TrackerState = new TrackerState("ClubDetected");
        TrackerState = new TrackerState("Tracking");

        Log.Collect.Debug($"Shot received. Shot ID [{shotInfo.ShotID}].");

        var shotData = new ShotData(shotInfo);
        lock (_syncRoot)
        {
            // The newest shot replaces any pending one; with shots at t=0 s and t=3 s, the timer
            // fires at t=8 s and completes only the second shot.
            _shotInProgress = shotData;
            // Start alone does not reset a timer that is already running, so it is stopped first.
            _presentDataIfReadyTimer.Stop();
            _presentDataIfReadyTimer.Start();
        }
        var rawData = JsonConvert.SerializeObject(shotInfo);
        RaiseOnRawDataReceived(rawData);
    }

    private void LaunchMonitorSpinReceived(ForesightUsbDeviceSdk.SpinData spinInfo)
    {
        var spinData = new SpinData(spinInfo);
        lock (_syncRoot)
        {
            Log.Collect.Debug($"Spin data received. Shot ID [{spinInfo.ShotID}].");
            _lastSpinData = spinData;
        }
        var rawData = JsonConvert.SerializeObject(spinInfo);
        RaiseOnRawDataReceived(rawData);
    }

    /// <summary>
    /// Impact events are only logged and never cached or forwarded.
    /// </summary>
    private static void LaunchMonitorScreenImpactReceived(ForesightUsbDeviceSdk.ScreenImpactData impactInfo)
    {
        Log.Collect.Debug($"Screen impact received. Shot ID [{impactInfo.ShotID}], at [{impactInfo.TimeFromContactToScreenMs} ms]");
    }

    private void RaiseOnRawDataReceived(string? rawData) => OnRawDataReceived?.Invoke(rawData);

    /// <summary>
    /// Runs on a thread-pool thread once per timer start.
    /// </summary>
    private void TimedOutWaitingForPresentDataIfReady(object? state, ElapsedEventArgs elapsedEventArgs) =>
        HandleTrackComplete();
}
