/*
 * Adapts the SkyTrak SDK wrapper's callback events to the launch monitor receiver interface. The
 * constructor hooks the SDK events and active-student changes, and Dispose unhooks them. Once
 * Connect succeeds, OnConnected arms the box and requests MMS data. OnMMSUpdated turns the
 * CoursePlay feature flag into the licensing stream. OnShotEnded reads that stream, runs the
 * flight model, publishes LaunchData, StrokeData and TrackerState, and re-arms the box. Disconnect
 * and OnDisconnected share a flag that tells a user disconnect apart from a lost connection.
 */
using System;
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.LaunchMonitor;
using MelraLin.Collect.SkyTrak.SdkWrapper;
using MelraLin.MotionCatalyst.DomainModel.Entities.Students;
using MelraLin.MotionCatalyst.DomainModel.Protocol;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Rx;
using TelnoRen.Model.Interfaces;
using MotionCatalyst.Logging;
using System.Reactive.Subjects;

namespace MelraLin.Collect.SkyTrak;

public sealed class Receiver : ILaunchMonitorReceiver, IHardwareWithLicenseState
{
    /// <summary>
    /// Lets a second Dispose call return at once; it is set in a finally block, so it is true even
    /// when cleanup throws.
    /// </summary>
    public bool _disposed;
    private readonly IActiveStudentService _activeStudentService;
    /// <summary>
    /// Starts as true, so shots pass the licence check until MMS data reports the CoursePlay flag
    /// as off.
    /// </summary>
    private readonly BehaviorSubject<bool> _isLicensed = new(value: true);
    private readonly SkyTrakSw _sdk;
    private LaunchData? _launchData;
    private StrokeData? _strokeData;
    private TrackerState? _trackerState;
    /// <summary>
    /// Only Disconnect sets this to true, and Connect clears it. OnDisconnected reads it to pick
    /// the reason it reports.
    /// </summary>
    private bool _wasDisconnectedByUser;

    /// <exception cref="ArgumentNullException">
    /// <paramref name="activeStudentService"/> or <paramref name="sdk"/> is <see langword="null"/>.
    /// </exception>
    public Receiver(LaunchMonitorIdentifier identifier, LaunchMonitorAddress address, SkyTrakSw sdk,
        IActiveStudentService activeStudentService, LaunchMonitorMetadata metadata)
    {
        _activeStudentService = activeStudentService ?? throw new ArgumentNullException(nameof(activeStudentService));
        _sdk = sdk ?? throw new ArgumentNullException(nameof(sdk));
        Identifier = identifier;
        Address = address;
        Metadata = metadata;
        // These handlers stay attached to the SDK until Dispose removes each one.
        _sdk.OnConnected += OnConnected;
        _sdk.OnConnectFail += OnConnectFail;
        _sdk.OnDisconnected += OnDisconnected;
        _sdk.OnMMSUpdated += OnMMSUpdated;
        _sdk.OnShotStarted += OnShotStarted;
        _sdk.OnShotEnded += OnShotEnded;
        _sdk.OnFailReadBoxMms += OnFailReadBoxMms;
        _activeStudentService.ActiveStudentChanged += HandleActiveStudentChanged;
    }

    public void Connect()
    {
        // Cleared so that, after a reconnect, a later drop is reported as ConnectionLost instead
        // of DisconnectByUser.
        _wasDisconnectedByUser = false;
        _sdk.BoxConnect(Identifier.Identifier);
    }

    public void Disconnect()
    {
        // When the box is not connected the method returns before setting the user flag, so no
        // disconnect reason is recorded.
        if (!_sdk.IsConnected) return;

        _wasDisconnectedByUser = true;

        // A disarm failure is only logged, so BoxDisconnect still runs.
        try
        {
            _sdk.BoxDisarm();
        }
        catch (Exception ex)
        {
            Log.Collect.Warn(ex, "Failed to disarm");
        }

        _sdk.BoxDisconnect();
    }

    public event Action<DisconnectReasonEnum>? Disconnected;
    public event Action? OnLaunchData;
    public event Action<string>? OnRawDataReceived;

    public event Action? OnSensorStateChanged;

    public event Action? OnStrokeConditionsChanged;

    public event Action? OnStrokeData;

    public event Action? OnTrackerStateChanged;

    public LaunchMonitorAddress Address { get; }

    public LaunchMonitorMetadata Metadata { get; }
    public LaunchMonitorIdentifier Identifier { get; }

    public LaunchData? LaunchData
    {
        get => _launchData;
        private set
        {
            // Compares by reference: assigning a new instance always raises OnLaunchData, even
            // when its values equal the old one.
            if (ReferenceEquals(_launchData, value)) return;
            _launchData = value;
            OnLaunchData?.Invoke();
        }
    }

    /// <summary>
    /// Always null, so OnSensorStateChanged is never raised.
    /// </summary>
    public SensorState? SensorState => null;

    /// <summary>
    /// Setting this raises no event, unlike LaunchData and StrokeData.
    /// </summary>
    public StrokeConditions? StrokeConditions { get; private set; }

    public StrokeData? StrokeData
    {
        get => _strokeData;
        private set
        {
            if (ReferenceEquals(_strokeData, value)) return;
            _strokeData = value;
            OnStrokeData?.Invoke();
        }
    }

    public TrackerState? TrackerState
    {
        get => _trackerState;
        private set
        {
            // Uses == instead of the reference checks used above, so whether an equal new state
            // raises the event depends on how TrackerState defines equality.
            if (_trackerState == value) return;
            _trackerState = value;
            OnTrackerStateChanged?.Invoke();
        }
    }

    public INonBlockingObservable<bool> IsLicensed => _isLicensed.CastToNonBlocking();

    public void Dispose()
    {
        if (_disposed) return;

        try
        {
            // Unhooked first, so handedness changes stop reaching the SDK while the box is being
            // disconnected.
            _activeStudentService.ActiveStudentChanged -= HandleActiveStudentChanged;

            try
            {
                if (_sdk.IsConnected)
                {
                    try
                    {
                        _sdk.BoxDisarm();
                    }
                    catch (Exception ex)
                    {
                        Log.Collect.Info(ex, "Failed to disarm");
                    }

                    _sdk.BoxDisconnect();
                }
            }
            catch (STSWRunTimeException ex)
            {
                Log.Collect.Warn(ex, "Unable to disconnect from SkyTrack device");
            }

            _sdk.OnConnected -= OnConnected;
            _sdk.OnConnectFail -= OnConnectFail;
            _sdk.OnDisconnected -= OnDisconnected;
            _sdk.OnMMSUpdated -= OnMMSUpdated;
            _sdk.OnShotStarted -= OnShotStarted;
            _sdk.OnShotEnded -= OnShotEnded;
            _sdk.OnFailReadBoxMms -= OnFailReadBoxMms;
            _isLicensed.Dispose();
        }
        finally
        {
            _disposed = true;
        }
    }

    private void OnDisconnected()
    {
        Log.Collect.Debug($"Connected change, there is no longer a device connected");
        Disconnected?.Invoke(_wasDisconnectedByUser
            ? DisconnectReasonEnum.DisconnectByUser
            : DisconnectReasonEnum.ConnectionLost
        );
    }

    private static void OnFailReadBoxMms() => Log.Collect.Error("Failed to read MMS data from the SkyTrak device");

    /// <summary>
    /// A null student, or any handedness other than Left, maps to the right-handed box state.
    /// </summary>
    private void HandleActiveStudentChanged(Student? obj)
    {
        if (!_sdk.IsConnected) return;

        try
        {
            _sdk.BoxSetHandedness(obj?.Handedness == Handedness.Left
                ? RIPEBoxHandednessStateType.eRIPEBoxStateLeftHanded
                : RIPEBoxHandednessStateType.eRIPEBoxStateRightHanded
            );
        }
        catch (STSWRunTimeException ex)
        {
            Log.Collect.Error(ex, "Failed to set handedness");
        }
    }

    private void OnConnected()
    {
        Log.Collect.Info($"Connected to device {Identifier}, attempting to arm");

        try
        {
            _sdk.BoxArm();
        }
        catch (Exception ex)
        {
            Log.Collect.Warn(ex, "Failed to arm device");
        }

        try
        {
            _sdk.UpdateConnectedBoxMMSData();
        }
        catch (Exception ex)
        {
            Log.Collect.Warn(ex, "Failed to update MMS data");
        }
    }

    private void OnConnectFail(RIPEErrType error) => Log.Collect.Error($"Error type: {error}");

    private void OnMMSUpdated()
    {
        // The SDK can raise this before the data is readable; in that case the licence state is
        // left unchanged.
        if (!_sdk.isMMSDataReady)
            return;

        using MmsData mmsData = _sdk.CopyConnectedBoxMMSData();
        // The copied MMS data is disposed when the method returns, through the using declaration
        // above.
        var isCoursePlayEnabled = mmsData.GetFeatureFlag(STSWMMSFeatureFlagType.Module_CoursePlay);
        Log.Collect.Debug($"Is the 'CoursePlay' flag enabled: {isCoursePlayEnabled}");
        // OnShotEnded reads the latest value pushed here to decide whether shot data is published.
        _isLicensed.OnNext(isCoursePlayEnabled);
    }

    private void OnShotEnded(STSWShotParamsType shotParameters)
    {
        Log.Collect.Debug("Method called.");

        try
        {
            if (!IsLicensed.Latest())
            {
                Log.Collect.Warn("Device is not licensed with a SkyTrak 'CoursePlay' subscription, blocking shot data");
                return;
            }

            // Every status other than INVALID is processed. Non-VALID statuses still produce data,
            // but ToStrokeData marks the landing as not valid.
            switch (shotParameters.status)
            {
                case not STSWShotStatusType.STSW_SHOT_ST_INVALID:
                {
                    // The flight model gets a flag that is true only for a left-handed active
                    // student.
                    FlightModelResults flightModelResults = FlightModel.Calculate(shotParameters,
                        _activeStudentService.ActiveStudent.Handedness == Handedness.Left
                    );
                    // LaunchData is set before StrokeData because StrokeData embeds it.
                    // TrackerState is set last, so its listeners see the finished shot data.
                    LaunchData = shotParameters.ToLaunchData(flightModelResults);
                    StrokeConditions = null;
                    StrokeData = shotParameters.ToStrokeData(flightModelResults, LaunchData);
                    TrackerState = new TrackerState(TrackerStates.TrackComplete);
                    break;
                }
                default:
                    Log.Collect.Warn($"Shot status is {shotParameters.status}, not a valid shot. Canceling.");

                    // An invalid shot only changes the tracker state; the earlier launch and
                    // stroke data stay in place.
                    TrackerState = new TrackerState(TrackerStates.TrackIsInvalid);

                    break;
            }
        }
        catch (STSWRunTimeException ex)
        {
            Log.Collect.Error(ex, $"""
                                   Unable to arm the SkyTrak device after the previous shot, so the device is not ready to receive a new shot due to this.
                                   Error code from th SkyTrak SDK is {ex.ErrorCode}
                                   """);
        }
        catch (Exception ex)
        {
            Log.Collect.Error(ex, $"Unable to process data from the shot detected by the SkyTrak launch monitor");
        }
        finally
        {
            // Re-arms after every shot, including unlicensed, invalid and failed ones, so the box
            // is ready for the next shot.
            _sdk.BoxArm();
        }
    }

    private void OnShotStarted()
    {
        Log.Collect.Debug("Method called");
        // The Tracking state is set when a shot starts and is replaced by TrackComplete or
        // TrackIsInvalid in OnShotEnded.
        TrackerState = new TrackerState { StateString = TrackerStates.Tracking };
    }

    /// <summary>
    /// Passes straight through to the SDK; unlike Disconnect, it does not catch exceptions.
    /// </summary>
    public void Arm() => _sdk.BoxArm();

    public void Disarm() => _sdk.BoxDisarm();
}
