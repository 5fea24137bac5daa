/*
 * Turns events from a launch monitor's receiver into stroke records and timing events for capture.
 * The constructor subscribes to five receiver events, and each handler copies the receiver's
 * latest values into the one record in progress under a shared lock, then raises StrokeUpdated. A
 * tracker state change first sets the confirmed and complete flags. It is then passed to a handler
 * chosen by device type, which maps that device's state strings to TrackerState, stamps the impact
 * time from a precision clock minus the trigger delay, and raises TrackConfirmed and Trigger. On
 * completion the record becomes PreviousData, goes to StrokeComplete and is replaced.
 */
using MelraLin.Collect.Core.LaunchMonitor;
using MelraLin.DomainModel.Collect.LaunchMonitor;
using MelraLin.MotionCatalyst.DomainModel.Collect;
using MelraLin.Utils.Types.Extensions;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings.Hardware;
using TelnoRen.Model.Capture;
using TelnoRen.Utilities.Time;

namespace TelnoRen.Model.Hardware.LaunchMonitor
{
    /// <summary>
    /// Implements ITriggerSource through the Trigger event, which fires at track confirmation with
    /// the same time passed to TrackConfirmed. Dispose detaches the handlers from the receiver;
    /// until then the receiver's events keep this instance reachable.
    /// </summary>
    public sealed class LaunchMonitorDataManager : ITriggerSource, IDisposable
    {
        #region Fields

        /// <summary>
        /// Created by the factory in the constructor and owned here, since Dispose disposes it.
        /// Every club-detected and impact time comes from its readings.
        /// </summary>
        private readonly IPrecisionClock _clock;
        private readonly ILaunchMonitorDevice _device;
        private readonly LaunchMonitorSettings _launchMonitorSettings;
        /// <summary>
        /// Time of the current stroke's club detection or confirmation, already shifted back by the
        /// trigger delay. It is written by the "ClubDetected" branch of
        /// ReceiverOnTrackerStateChanged and by the confirmation branch of every device handler
        /// except TrackMan's. It is read by the events and copied into ImpactTime.
        /// </summary>
        private TimeSpan _clubDetectedTime;
        private bool _isDisposed;
        /// <summary>
        /// The single mutable record that receiver events fill in. It is handed by reference to
        /// StrokeUpdated and StrokeComplete. On completion it is replaced, not cleared, so a
        /// subscriber holding the old one sees no later changes.
        /// </summary>
        private LaunchMonitorCapturedData _launchMonitorDataInProgress;
        private readonly ILaunchMonitorReceiver _receiver;
        /// <summary>
        /// Guards the record in progress, the tracker flags and _clubDetectedTime. The dispatcher
        /// holds it while calling a device handler that enters it again, which relies on
        /// System.Threading.Lock letting the same thread re-enter.
        /// </summary>
        private readonly Lock _syncRoot = new();
        /// <summary>
        /// Written only through the TrackerState setter, so every change raises
        /// TrackerStateChanged.
        /// </summary>
        private LaunchMonitorTrackerState _trackerState;

        #endregion

        #region Constructors

        /// <summary>
        /// Throws ArgumentNullException for a null device, settings or clock factory. The first
        /// record is seeded from the receiver's current trajectory points and stroke conditions,
        /// with null trajectory points when the receiver has no stroke data yet.
        /// </summary>
        public LaunchMonitorDataManager(ILaunchMonitorDevice device, LaunchMonitorSettings launchMonitorSettings, IPrecisionClockFactory precisionClockFactory)
        {
            ArgumentNullException.ThrowIfNull(precisionClockFactory);
            _device = device ?? throw new ArgumentNullException(nameof(device));
            _launchMonitorSettings = launchMonitorSettings ?? throw new ArgumentNullException(nameof(launchMonitorSettings));
            // The receiver is read once here, so Dispose unsubscribes from the same instance it
            // subscribed to, even if the device's property later returns another.
            _receiver = device.Receiver;
            _clock = precisionClockFactory.CreateClock(false);
            _launchMonitorDataInProgress = new LaunchMonitorCapturedData
            {
                DeviceType = _device.Identifier.Type,
                BallTrajectoryPoints = _receiver.StrokeData?.BallTrajectoryPoints,
                ClubTrajectoryPoints = _receiver.StrokeData?.ClubTrajectoryPoints,
                StrokeConditions = _receiver.StrokeConditions
            };
            // Handlers are attached only after every field is set, so no receiver event can reach
            // a partly built instance.
            _receiver.OnLaunchData += ReceiverOnLaunchData;
            _receiver.OnSensorStateChanged += ReceiverOnSensorStateChanged;
            _receiver.OnStrokeConditionsChanged += ReceiverOnStrokeConditionsChanged;
            _receiver.OnStrokeData += ReceiverOnStrokeData;
            _receiver.OnTrackerStateChanged += ReceiverOnTrackerStateChanged;
        }

        #endregion

        #region Events

        /// <summary>
        /// Raised only from FireTrackConfirmed, after TrackConfirmed, with the same club-detected
        /// time. It is never raised with null here.
        /// </summary>
        public event Action<TimeSpan?>? Trigger;
        /// <summary>
        /// Set from the raw state string before the device handler runs. It becomes true only after
        /// "TrackComplete" and false after the confirming, post-processing and error strings. Any
        /// other string leaves it unchanged.
        /// </summary>
        public bool IsTrackComplete { get; private set; }
        /// <summary>
        /// True after "Tracking", "TrackConfirmed" or "PostProcessing", and false after
        /// "TrackComplete" or "Error". It follows the raw string for every device type, so for
        /// BriteTix a "Tracking" string sets it, although that handler does not confirm on it.
        /// </summary>
        public bool IsTrackConfirmed { get; private set; }
        /// <summary>
        /// The record that was in progress when the last track completed, and the same object
        /// passed to StrokeComplete. It stays null until the first completion.
        /// </summary>
        public LaunchMonitorCapturedData? PreviousData { get; private set; }

        #endregion

        #region Properties

        /// <summary>
        /// Returns the shifted club-detected time, either copied at confirmation or carried over
        /// from the previous stroke when the record was created at completion. The null branch logs
        /// and returns zero instead of throwing.
        /// </summary>
        public TimeSpan TimeOfImpactForDataInProgress
        {
            get
            {
                if (_launchMonitorDataInProgress == null)
                {
                    Log.Model.Error("LaunchMonitorDataInProgress was null (this should not happen)");
                    return TimeSpan.Zero;
                }
                return _launchMonitorDataInProgress.ImpactTime;
            }
        }

        /// <summary>
        /// Setting the current value again raises nothing. A change raises TrackerStateChanged with
        /// the old and new values, while the device handler that set it still holds the lock.
        /// </summary>
        public LaunchMonitorTrackerState TrackerState
        {
            get => _trackerState;
            private set
            {
                if (_trackerState == value) return;
                var previousTrackerState = _trackerState;
                _trackerState = value;
                TrackerStateChanged?.Invoke(previousTrackerState, value);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Detaches all five receiver handlers and disposes the clock, and a second call does
        /// nothing. The flag is set in finally, so if unsubscribing or disposing the clock throws,
        /// later calls still return early and do not retry.
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed)
                return;
            try
            {
                _receiver.OnLaunchData -= ReceiverOnLaunchData;
                _receiver.OnSensorStateChanged -= ReceiverOnSensorStateChanged;
                _receiver.OnStrokeConditionsChanged -= ReceiverOnStrokeConditionsChanged;
                _receiver.OnStrokeData -= ReceiverOnStrokeData;
                _receiver.OnTrackerStateChanged -= ReceiverOnTrackerStateChanged;
                _clock.Dispose();
            }
            finally
            {
                _isDisposed = true;
            }
        }

        /// <summary>
        /// Passes the time stamped by the latest club detection or confirmation. For TrackMan this
        /// is the time stamped when the "ClubDetected" string arrived.
        /// </summary>
        private void FireClubDetected()
        {
            ClubDetected?.Invoke(_clubDetectedTime);
        }

        /// <summary>
        /// Every device handler raises this while holding the lock and before replacing the record,
        /// so subscribers get the finished record, which is by then also PreviousData.
        /// </summary>
        private void FireStrokeComplete()
        {
            Log.Model.Debug("Raise StrokeComplete event.");
            StrokeComplete?.Invoke(_launchMonitorDataInProgress!);
        }

        /// <summary>
        /// Passes the live record. Receiver data handlers raise it after releasing the lock, while
        /// device handlers raise it still holding the lock.
        /// </summary>
        private void FireStrokeUpdated()
        {
            StrokeUpdated?.Invoke(_launchMonitorDataInProgress!);
        }

        /// <summary>
        /// Both events get the same value, and TrackConfirmed runs before Trigger, so a subscriber
        /// to both sees them in that order.
        /// </summary>
        private void FireTrackConfirmed()
        {
            TrackConfirmed?.Invoke(_clubDetectedTime);
            Trigger?.Invoke(_clubDetectedTime);
        }

        /// <summary>
        /// Handles the newer GaldaRio type. "Tracking" confirms the track and "TrackComplete"
        /// closes it, while every other string only raises StrokeUpdated. The fresh record carries
        /// the GaldaRioNew type as a constant rather than reading it from the device.
        /// </summary>
        private void GaldaRioNewOnTrackerStateChanged()
        {
            using (_syncRoot.EnterScope())
            {
                switch (_receiver.TrackerState.StateString)
                {
                    default:
                        FireStrokeUpdated();
                        return;
                    case "Tracking":
                        TrackerState = LaunchMonitorTrackerState.TrackConfirmed;
                        // The impact time is the clock reading at confirmation minus the trigger
                        // delay, not a time sent by the device. If ms() turns a delay of 50 into
                        // 50 milliseconds, a reading of 12.300 s gives 12.250 s.
                        _clubDetectedTime = SampleClockWithSettingsDelay();
                        if (_launchMonitorDataInProgress != null)
                        {
                            _launchMonitorDataInProgress.ImpactTime = _clubDetectedTime;
                        }
                        Log.Model.Debug($"Track confirmed at time {_clubDetectedTime}, added delay of {-_launchMonitorSettings.TriggerDelayMs.ms()}");
                        FireStrokeUpdated();
                        // GaldaRio devices raise ClubDetected at confirmation because they have
                        // no separate club-detected state. ForeSight, BriteTix and SkyTrak do not
                        // raise it at all.
                        FireClubDetected();
                        FireTrackConfirmed();
                        break;
                    case "TrackComplete":
                        TrackerState = LaunchMonitorTrackerState.TrackComplete;
                        Log.Model.Debug("Track complete at time " + _clock.GetTimeSpan());
                        // PreviousData is set before StrokeComplete, so subscribers that read it
                        // during the event see the record just completed.
                        PreviousData = _launchMonitorDataInProgress;
                        FireStrokeComplete();
                        // The fresh record keeps ImpactTime from the stroke just completed until
                        // the next confirmation overwrites it. LaunchData and StrokeData stay
                        // unset until the receiver raises its launch and stroke data events again.
                        _launchMonitorDataInProgress = new LaunchMonitorCapturedData
                        {
                            DeviceType = LaunchMonitorTypeEnum.GaldaRioNew,
                            BallTrajectoryPoints = _receiver.StrokeData?.BallTrajectoryPoints,
                            ClubTrajectoryPoints = _receiver.StrokeData?.ClubTrajectoryPoints,
                            ImpactTime = _clubDetectedTime,
                            StrokeConditions = _receiver.StrokeConditions
                        };
                        break;
                }
            }
        }

        /// <summary>
        /// Uses the same mapping and event order as GaldaRioNewOnTrackerStateChanged, including
        /// ClubDetected at confirmation. Only the device type put on the fresh record differs.
        /// </summary>
        private void GaldaRioOnTrackerStateChanged()
        {
            using (_syncRoot.EnterScope())
            {
                switch (_receiver.TrackerState.StateString)
                {
                    default:
                        FireStrokeUpdated();
                        return;
                    case "Tracking":
                        TrackerState = LaunchMonitorTrackerState.TrackConfirmed;
                        _clubDetectedTime = SampleClockWithSettingsDelay();
                        if (_launchMonitorDataInProgress != null)
                        {
                            _launchMonitorDataInProgress.ImpactTime = _clubDetectedTime;
                        }
                        Log.Model.Debug($"Track confirmed at time {_clubDetectedTime}, added delay of {-_launchMonitorSettings.TriggerDelayMs.ms()}");
                        FireStrokeUpdated();
                        // ClubDetected is raised before TrackConfirmed and Trigger, so listeners
                        // receive the detection time first, with the same value.
                        FireClubDetected();
                        FireTrackConfirmed();
                        break;
                    case "TrackComplete":
                        TrackerState = LaunchMonitorTrackerState.TrackComplete;
                        Log.Model.Debug("Track complete at time " + _clock.GetTimeSpan());
                        PreviousData = _launchMonitorDataInProgress;
                        FireStrokeComplete();
                        _launchMonitorDataInProgress = new LaunchMonitorCapturedData
                        {
                            DeviceType = LaunchMonitorTypeEnum.GaldaRio,
                            BallTrajectoryPoints = _receiver.StrokeData?.BallTrajectoryPoints,
                            ClubTrajectoryPoints = _receiver.StrokeData?.ClubTrajectoryPoints,
                            ImpactTime = _clubDetectedTime,
                            StrokeConditions = _receiver.StrokeConditions
                        };
                        break;
                }
            }
        }

        /// <summary>
        /// Shared by the three ForeSight types; the caller passes the type so that the fresh record
        /// created at completion is labelled with the exact model. Confirmation raises
        /// TrackConfirmed and Trigger but not ClubDetected.
        /// </summary>
        private void ForeSightOnTrackerStateChanged(LaunchMonitorTypeEnum foreSightType)
        {
            using (_syncRoot.EnterScope())
            {
                switch (_receiver.TrackerState.StateString)
                {
                    default:
                        FireStrokeUpdated();
                        return;
                    case "Tracking":
                        TrackerState = LaunchMonitorTrackerState.TrackConfirmed;
                        _clubDetectedTime = SampleClockWithSettingsDelay();
                        if (_launchMonitorDataInProgress != null)
                        {
                            _launchMonitorDataInProgress.ImpactTime = _clubDetectedTime;
                        }
                        Log.Model.Debug($"Track confirmed at time {_clubDetectedTime}, added delay of {-_launchMonitorSettings.TriggerDelayMs.ms()}");
                        FireStrokeUpdated();
                        FireTrackConfirmed();
                        break;
                    case "TrackComplete":
                        TrackerState = LaunchMonitorTrackerState.TrackComplete;
                        Log.Model.Debug("Track complete at time " + _clock.GetTimeSpan());
                        PreviousData = _launchMonitorDataInProgress;
                        FireStrokeComplete();
                        _launchMonitorDataInProgress = new LaunchMonitorCapturedData
                        {
                            DeviceType = foreSightType,
                            BallTrajectoryPoints = _receiver.StrokeData?.BallTrajectoryPoints,
                            ClubTrajectoryPoints = _receiver.StrokeData?.ClubTrajectoryPoints,
                            ImpactTime = _clubDetectedTime,
                            StrokeConditions = _receiver.StrokeConditions
                        };
                        break;
                }
            }
        }

        /// <summary>
        /// Follows the ForeSight handler's flow but keys on a different confirmation string. A
        /// "Tracking" string falls to the default branch and only raises StrokeUpdated.
        /// </summary>
        private void BriteTixOnTrackerStateChanged()
        {
            using (_syncRoot.EnterScope())
            {
                switch (_receiver.TrackerState.StateString)
                {
                    default:
                        FireStrokeUpdated();
                        return;
                    // BriteTix reports confirmation as "TrackConfirmed", not "Tracking".
                    case "TrackConfirmed":
                        TrackerState = LaunchMonitorTrackerState.TrackConfirmed;
                        _clubDetectedTime = SampleClockWithSettingsDelay();
                        if (_launchMonitorDataInProgress != null)
                        {
                            _launchMonitorDataInProgress.ImpactTime = _clubDetectedTime;
                        }
                        Log.Model.Debug($"Track confirmed at time {_clubDetectedTime}, added delay of {-_launchMonitorSettings.TriggerDelayMs.ms()}");
                        FireStrokeUpdated();
                        FireTrackConfirmed();
                        break;
                    case "TrackComplete":
                        TrackerState = LaunchMonitorTrackerState.TrackComplete;
                        Log.Model.Debug("Track complete at time " + _clock.GetTimeSpan());
                        PreviousData = _launchMonitorDataInProgress;
                        FireStrokeComplete();
                        _launchMonitorDataInProgress = new LaunchMonitorCapturedData
                        {
                            DeviceType = LaunchMonitorTypeEnum.BriteTix,
                            BallTrajectoryPoints = _receiver.StrokeData?.BallTrajectoryPoints,
                            ClubTrajectoryPoints = _receiver.StrokeData?.ClubTrajectoryPoints,
                            ImpactTime = _clubDetectedTime,
                            StrokeConditions = _receiver.StrokeConditions
                        };
                        break;
                }
            }
        }

        /// <summary>
        /// Copies the receiver's launch data into the record under the lock. StrokeUpdated is
        /// raised after the lock is released, so its subscribers do not run inside the lock on this
        /// path.
        /// </summary>
        private void ReceiverOnLaunchData()
        {
            using (_syncRoot.EnterScope())
            {
                if (_launchMonitorDataInProgress != null)
                    _launchMonitorDataInProgress.LaunchData = _receiver.LaunchData;
            }
            FireStrokeUpdated();
        }

        /// <summary>
        /// Sensor state is not stored in the record. The change is passed on only as a
        /// StrokeUpdated carrying the unchanged record.
        /// </summary>
        private void ReceiverOnSensorStateChanged()
        {
            FireStrokeUpdated();
        }

        /// <summary>
        /// Replaces the conditions on the record in progress. Because the fresh record created at
        /// completion also reads them from the receiver, conditions carry over from one stroke to
        /// the next.
        /// </summary>
        private void ReceiverOnStrokeConditionsChanged()
        {
            using (_syncRoot.EnterScope())
            {
                if (_launchMonitorDataInProgress != null)
                    _launchMonitorDataInProgress.StrokeConditions = _receiver.StrokeConditions;
            }
            FireStrokeUpdated();
        }

        /// <summary>
        /// Stores the whole stroke data here, whereas trajectory points are copied onto a record
        /// only when that record is created.
        /// </summary>
        private void ReceiverOnStrokeData()
        {
            using (_syncRoot.EnterScope())
            {
                if (_launchMonitorDataInProgress != null)
                    _launchMonitorDataInProgress.StrokeData = _receiver.StrokeData;
            }
            FireStrokeUpdated();
        }

        /// <summary>
        /// Runs in two steps under one lock. First the common flags, and for "ClubDetected" the
        /// club-detected time, are updated from the raw state string. Then the handler for the
        /// device type reads the receiver's state string again and interprets it in its own way.
        /// </summary>
        private void ReceiverOnTrackerStateChanged()
        {
            using (_syncRoot.EnterScope())
            {
                switch (_receiver.TrackerState.StateString)
                {
                    case "Tracking":
                    case "TrackConfirmed":
                        IsTrackConfirmed = true;
                        IsTrackComplete = false;
                        break;
                    case "PostProcessing":
                        IsTrackConfirmed = true;
                        IsTrackComplete = false;
                        break;
                    case "TrackComplete":
                        IsTrackConfirmed = false;
                        IsTrackComplete = true;
                        break;
                    case "ClubDetected":
                        // This stamp is what TrackMan's handler logs and later copies into
                        // ImpactTime, so it must happen before the dispatch below.
                        _clubDetectedTime = SampleClockWithSettingsDelay();
                        break;
                    case "Error":
                        IsTrackConfirmed = false;
                        IsTrackComplete = false;
                        break;
                }
                // An unknown device type is only logged as an error. No StrokeUpdated is raised
                // and TrackerState stays as it was.
                switch (_device.Identifier.Type)
                {
                    case LaunchMonitorTypeEnum.TrackMan:
                        TrackManOnTrackerStateChanged();
                        break;
                    case LaunchMonitorTypeEnum.GaldaRio:
                        GaldaRioOnTrackerStateChanged();
                        break;
                    case LaunchMonitorTypeEnum.GaldaRioNew:
                        GaldaRioNewOnTrackerStateChanged();
                        break;
                    case LaunchMonitorTypeEnum.BriteTix:
                        BriteTixOnTrackerStateChanged();
                        break;
                    case LaunchMonitorTypeEnum.ForeSight:
                        ForeSightOnTrackerStateChanged(LaunchMonitorTypeEnum.ForeSight);
                        break;
                    case LaunchMonitorTypeEnum.ForeSightGC2:
                        ForeSightOnTrackerStateChanged(LaunchMonitorTypeEnum.ForeSightGC2);
                        break;
                    case LaunchMonitorTypeEnum.ForeSightGCQuad:
                        ForeSightOnTrackerStateChanged(LaunchMonitorTypeEnum.ForeSightGCQuad);
                        break;
                    case LaunchMonitorTypeEnum.SkyTrak:
                        SkyTrakOnTrackerStateChanged();
                        break;
                    case LaunchMonitorTypeEnum.BriteTixKit:
                        BriteTixKitOnTrackerStateChanged();
                        break;
                    default:
                        Log.Model.Error("TrackerStateChanged from unsupported launchmonitor type");
                        break;
                }
            }
        }

        /// <summary>
        /// Shifts the clock reading back by the configured trigger delay; a delay of zero returns
        /// the raw reading.
        /// </summary>
        private TimeSpan SampleClockWithSettingsDelay()
            => _clock.GetTimeSpan() - _launchMonitorSettings.TriggerDelayMs.ms();

        /// <summary>
        /// Maps "Tracking" to confirmation and "TrackComplete" to completion like the ForeSight
        /// handler, and also handles "TrackIsInvalid". The return at the end of each branch acts
        /// like break, since nothing follows the switch.
        /// </summary>
        private void SkyTrakOnTrackerStateChanged()
        {
            using (_syncRoot.EnterScope())
            {
                switch (_receiver.TrackerState.StateString)
                {
                    default:
                        FireStrokeUpdated();
                        return;
                    case "Tracking":
                        TrackerState = LaunchMonitorTrackerState.TrackConfirmed;
                        _clubDetectedTime = SampleClockWithSettingsDelay();
                        if (_launchMonitorDataInProgress != null)
                        {
                            _launchMonitorDataInProgress.ImpactTime = _clubDetectedTime;
                        }
                        Log.Model.Debug($"Track confirmed at time {_clubDetectedTime}, added delay of {-_launchMonitorSettings.TriggerDelayMs.ms()}");
                        FireStrokeUpdated();
                        FireTrackConfirmed();
                        return;
                    case "TrackComplete":
                        TrackerState = LaunchMonitorTrackerState.TrackComplete;
                        Log.Model.Debug("Track complete at time " + _clock.GetTimeSpan());
                        PreviousData = _launchMonitorDataInProgress;
                        FireStrokeComplete();
                        _launchMonitorDataInProgress = new LaunchMonitorCapturedData
                        {
                            DeviceType = LaunchMonitorTypeEnum.SkyTrak,
                            BallTrajectoryPoints = _receiver.StrokeData?.BallTrajectoryPoints,
                            ClubTrajectoryPoints = _receiver.StrokeData?.ClubTrajectoryPoints,
                            ImpactTime = _clubDetectedTime,
                            StrokeConditions = _receiver.StrokeConditions
                        };
                        return;
                    // SkyTrak and BriteTixKit can reject a shot. That drops the state to Idle
                    // without raising StrokeComplete or StrokeUpdated. The data in progress is
                    // kept and is not reset.
                    case "TrackIsInvalid":
                        TrackerState = LaunchMonitorTrackerState.Idle;
                        return;
                }
            }
        }

        /// <summary>
        /// Uses the same mapping as the SkyTrak handler, including the rejected-shot case, with
        /// BriteTixKit as the fresh record's device type.
        /// </summary>
        private void BriteTixKitOnTrackerStateChanged()
        {
            using (_syncRoot.EnterScope())
            {
                switch (_receiver.TrackerState.StateString)
                {
                    default:
                        FireStrokeUpdated();
                        return;
                    case "Tracking":
                        TrackerState = LaunchMonitorTrackerState.TrackConfirmed;
                        _clubDetectedTime = SampleClockWithSettingsDelay();
                        if (_launchMonitorDataInProgress != null)
                        {
                            _launchMonitorDataInProgress.ImpactTime = _clubDetectedTime;
                        }
                        Log.Model.Debug($"Track confirmed at time {_clubDetectedTime}, added delay of {-_launchMonitorSettings.TriggerDelayMs.ms()}");
                        FireStrokeUpdated();
                        FireTrackConfirmed();
                        break;
                    case "TrackComplete":
                        TrackerState = LaunchMonitorTrackerState.TrackComplete;
                        Log.Model.Debug("Track complete at time " + _clock.GetTimeSpan());
                        PreviousData = _launchMonitorDataInProgress;
                        FireStrokeComplete();
                        _launchMonitorDataInProgress = new LaunchMonitorCapturedData
                        {
                            DeviceType = LaunchMonitorTypeEnum.BriteTixKit,
                            BallTrajectoryPoints = _receiver.StrokeData?.BallTrajectoryPoints,
                            ClubTrajectoryPoints = _receiver.StrokeData?.ClubTrajectoryPoints,
                            ImpactTime = _clubDetectedTime,
                            StrokeConditions = _receiver.StrokeConditions
                        };
                        break;
                    case "TrackIsInvalid":
                        TrackerState = LaunchMonitorTrackerState.Idle;
                        break;
                }
            }
        }

        /// <summary>
        /// TrackMan sends club detection and confirmation as separate strings. The time is stamped
        /// by the dispatcher on "ClubDetected", and on "TrackConfirmed" that stored time becomes
        /// ImpactTime without a new clock reading, so the impact time marks detection rather than
        /// confirmation.
        /// </summary>
        private void TrackManOnTrackerStateChanged()
        {
            using (_syncRoot.EnterScope())
            {
                switch (_receiver.TrackerState.StateString)
                {
                    default:
                        FireStrokeUpdated();
                        return;
                    case "ClubDetected":
                        // The logged time was stamped by ReceiverOnTrackerStateChanged just before
                        // this handler ran.
                        Log.Model.Debug($"Launch Monitor Tracking: Club detected at: {_clubDetectedTime}, added delay of {-_launchMonitorSettings.TriggerDelayMs.ms()}");
                        FireStrokeUpdated();
                        FireClubDetected();
                        break;
                    case "TrackConfirmed":
                        TrackerState = LaunchMonitorTrackerState.TrackConfirmed;
                        // If no "ClubDetected" string arrived for this stroke, the time left over
                        // from the previous stroke is copied instead.
                        if (_launchMonitorDataInProgress != null)
                        {
                            _launchMonitorDataInProgress.ImpactTime = _clubDetectedTime;
                        }
                        Log.Model.Debug("Launch Monitor Tracking: Track confirmed at time " + _clock.GetTimeSpan());
                        FireStrokeUpdated();
                        FireTrackConfirmed();
                        break;
                    case "TrackComplete":
                        TrackerState = LaunchMonitorTrackerState.TrackComplete;
                        PreviousData = _launchMonitorDataInProgress;
                        Log.Model.Debug("Launch Monitor Tracking: Track complete");
                        FireStrokeComplete();
                        _launchMonitorDataInProgress = new LaunchMonitorCapturedData
                        {
                            DeviceType = LaunchMonitorTypeEnum.TrackMan,
                            BallTrajectoryPoints = _receiver.StrokeData?.BallTrajectoryPoints,
                            ClubTrajectoryPoints = _receiver.StrokeData?.ClubTrajectoryPoints,
                            ImpactTime = _clubDetectedTime - _launchMonitorSettings.TriggerDelayMs.ms(),
                            StrokeConditions = _receiver.StrokeConditions
                        };
                        break;
                }
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// StrokeUpdated fires for almost every receiver event and for every state string a device
        /// handler does not handle, and carries the live record. StrokeComplete fires once for each
        /// "TrackComplete" string that a device handler handles.
        /// </summary>
        public event Action<LaunchMonitorCapturedData>? StrokeUpdated;
        public event Action<LaunchMonitorCapturedData>? StrokeComplete;
        /// <summary>
        /// Receives the previous and new values from the TrackerState setter, only when the value
        /// actually changes.
        /// </summary>
        public event Action<LaunchMonitorTrackerState, LaunchMonitorTrackerState>? TrackerStateChanged;
        /// <summary>
        /// Raised only by the TrackMan and the two GaldaRio handlers. Other device types produce
        /// TrackConfirmed and Trigger alone.
        /// </summary>
        public event Action<TimeSpan>? ClubDetected;
        public event Action<TimeSpan>? TrackConfirmed;

        #endregion
    }
}
