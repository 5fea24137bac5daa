/*
 * Gathers one stroke at a time from a bound launch monitor device into an in-progress
 * LaunchMonitorData record and hands that same record to StrokeUpdated listeners after every
 * device event. Bind attaches the device's event handlers, and each handler merges launch data,
 * stroke data or stroke conditions into the record. The tracker-state handler drives the stroke's
 * life: it stamps the impact time, and on completion it imports the record into the parent model,
 * keeps it as PreviousData, raises StrokeComplete and starts a fresh record. Bind must run before
 * any device events reach this class.
 */
using System;
using TelnoRen.Collect.Interfaces;
using TelnoRen.Collect.Interfaces.Devices.MLM;
using TelnoRen.Collect.Interfaces.Structures.SLM;
using TelnoRen.Collect.Interfaces.Structures.TruGol;
using TelnoRen.Common.Units;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Persistence.DB.Entities.LaunchMonitor;
using TelnoRen.Services.Logging;
using TelnoRen.Utilities.Time;

namespace TelnoRen.Model.Data.Hardware.LaunchMonitor
{
    public class LaunchMonitorDataManager
    {
        #region Physical Device Bindings

        public ILaunchMonitorDevice Device { get; private set; }
        #endregion //Device Bindings

        /// <summary>
        /// The last finished stroke record, assigned on completion before the in-progress field is
        /// replaced, so it keeps pointing at the completed object.
        /// </summary>
        public ILaunchMonitorData PreviousData { get; private set; }

        #region Data Manager Members

        private readonly HardwareDataModel _parentModel;

        /// <summary>
        /// Tick count from TimeUtils.SafeTickCount taken when an SLM reports ClubDetected or a
        /// Swami reports Tracking; for SLM it is copied into ImpactTime only at TrackConfirmed.
        /// </summary>
        private TimeSpan _clubDetected;

        public event StrokeDelegate StrokeUpdated;
        public event StrokeDelegate StrokeComplete;

        /// <summary>
        /// Null until the first Bind call, which always assigns a record; every device handler
        /// writes into this object and both stroke events pass it on.
        /// </summary>
        private LaunchMonitorData _launchMonitorDataInProgress;

        public event Action<LaunchMonitorTrackerState, LaunchMonitorTrackerState> TrackerStateChanged;

        private LaunchMonitorTrackerState _trackerState;
        public LaunchMonitorTrackerState TrackerState
        {
            get
            {
                return _trackerState;
            }

            private set
            {
                // Assigning the current value again raises no TrackerStateChanged event.
                if (_trackerState == value)
                    return;

                var old = _trackerState;
                _trackerState = value;

                // Copying the delegate to a local keeps a subscriber that detaches between the
                // null check and the call from causing a null invocation.
                var handlers = TrackerStateChanged;
                if (handlers != null)
                    handlers(old, value);
            }
        }
    
        public LaunchMonitorDataManager(HardwareDataModel parent)
        {
            if (parent == null)
                throw new ArgumentNullException("parent");

            _parentModel = parent;
        }

        #region Generic HardwareDevice AddDataSample Methods


        private struct LMDataListener
        {
            public readonly ILaunchMonitorTriggerListener Listener;
            public readonly TimeSpan After;

            public LMDataListener(ILaunchMonitorTriggerListener listener, TimeSpan after)
            {
                this.Listener = listener;
                this.After = after;
            }
        }

        #endregion

        #region Binding Methods

        /// <summary>
        /// A null model is ignored; otherwise the DeviceTypeChanged subscription makes a device
        /// swap on the model rebind this manager to the new device.
        /// </summary>
        public void Bind(ILaunchMonitorModel model)
        {
            if (model == null)
                return;

            model.DeviceTypeChanged += Model_DeviceChanged;
            Bind(model.Device);
        }

        private void Model_DeviceChanged(ILaunchMonitorModel sender)
        {
            Bind(sender.Device);
        }

        /// <summary>
        /// Handlers are detached from the old device first, so its events stop writing into the
        /// record that is created for the new one; a null device leaves an empty record and no
        /// subscriptions.
        /// </summary>
        public void Bind(ILaunchMonitorDevice lmDevice)
        {
            if (Device != null)
            {
                Device.OnLaunchData -= Device_OnLaunchData;
                Device.OnSensorStateChanged -= Device_OnSensorStateChanged;
                Device.OnStrokeConditionsChanged -= Device_OnStrokeConditionsChanged;
                Device.OnStrokeData -= Device_OnStrokeData;
                Device.OnTrackerStateChanged -= Device_OnTrackerStateChanged;
            }

            Device = lmDevice;

            if (Device != null)
            {
                // The new record starts with the device's current stroke conditions and its launch
                // monitor type.
                _launchMonitorDataInProgress = new LaunchMonitorData(Device.StrokeConditions) { DeviceType = Device.LaunchMonitorType };
               
                Device.OnLaunchData += Device_OnLaunchData;
                Device.OnSensorStateChanged += Device_OnSensorStateChanged;
                Device.OnStrokeConditionsChanged += Device_OnStrokeConditionsChanged;
                Device.OnStrokeData += Device_OnStrokeData;
                Device.OnTrackerStateChanged += Device_OnTrackerStateChanged;
            }
            else
            {
                _launchMonitorDataInProgress = new LaunchMonitorData();
            }
        }

        /// <summary>
        /// Acts only for SLM and Swami devices, switching on the state string. SLM trace:
        /// ClubDetected at tick 5000 sets _clubDetected to 5000, TrackConfirmed then sets
        /// ImpactTime to 5000, and TrackComplete imports and completes the stroke. Unlisted states
        /// only raise StrokeUpdated.
        /// </summary>
        private void Device_OnTrackerStateChanged()
        {
            if (Device.LaunchMonitorType == LaunchMonitorType.SLM)
            {
                // The parent model's device type is set again on every tracker state change.
                _parentModel.Data.LaunchMonitor.DeviceType = LaunchMonitorType.SLM;
                switch (Device.TrackerState.StateString)
                {
                    case "ClubDetected":
                        // Lock state, and record current time so that it can be reused once the real time is stamped.
                        _clubDetected = TimeUtils.SafeTickCount;
                        Log.Debug("Launch Monitor Tracking: Club detected");
                        FireStrokeUpdated();
                        break;
                    case "TrackConfirmed":
                        _launchMonitorDataInProgress.ImpactTime = _clubDetected;
                        Log.Debug(@"Launch Monitor Tracking: Track confirmed at time " + _clubDetected);
                        FireStrokeUpdated();
                        break;
                    case "TrackComplete":
                        // The parent model receives the data before StrokeComplete fires, and the
                        // record is replaced only afterwards, so completion listeners see the
                        // finished stroke.
                        _parentModel.Data.LaunchMonitor.Import(_launchMonitorDataInProgress);
                        PreviousData = _launchMonitorDataInProgress;
                        Log.Debug("Launch Monitor Tracking: Track complete");
                        FireStrokeComplete();
                        _launchMonitorDataInProgress = new LaunchMonitorData(Device.StrokeConditions) { DeviceType = LaunchMonitorType.SLM };
                        break;
                    default:
                        FireStrokeUpdated();
                        break;
                }
            }

            else if (Device.LaunchMonitorType == LaunchMonitorType.Swami)
            {
                _parentModel.Data.LaunchMonitor.DeviceType = LaunchMonitorType.Swami;
                switch (Device.TrackerState.StateString)
                {
                    case "Tracking":
                        // Swami has no separate confirmation step, so the impact time is stamped
                        // as soon as tracking starts.
                        _clubDetected = TimeUtils.SafeTickCount;
                        _launchMonitorDataInProgress.ImpactTime = _clubDetected;
                        FireStrokeUpdated();
                        break;
                    case "Finished":
                        _parentModel.Data.LaunchMonitor.Import(_launchMonitorDataInProgress);
                        PreviousData = _launchMonitorDataInProgress;
                        FireStrokeComplete();
                        Log.Debug("FireStrokeComplete");
                        _launchMonitorDataInProgress = new LaunchMonitorData(Device.StrokeConditions) { DeviceType = LaunchMonitorType.Swami };
                        break;
                    default:
                        FireStrokeUpdated();
                        break;
                  }
            }
        }

        #endregion


        private void Device_OnLaunchData()
        {
            // Launch data can arrive before any stroke data, so an empty stroke data holder is
            // created to attach it to.
            if (_launchMonitorDataInProgress.StrokeData == null)
                _launchMonitorDataInProgress.StrokeData = new DBStrokeData();

            // Each launch data event replaces the earlier launch data with a new DBLaunchData
            // built from the device's current values.
            _launchMonitorDataInProgress.StrokeData.LaunchData = new DBLaunchData(Device.LaunchData);
            FireStrokeUpdated();
        }

        private void Device_OnStrokeData()
        {
            // The first stroke data of a stroke creates the holder from the device data; later
            // events merge into the existing record through Import.
            if (_launchMonitorDataInProgress.StrokeData == null)
                _launchMonitorDataInProgress.StrokeData = new DBStrokeData(Device.StrokeData);
            else
                _launchMonitorDataInProgress.Import(Device.StrokeData);

            FireStrokeUpdated();
        }

        private void Device_OnStrokeConditionsChanged()
        {
            _launchMonitorDataInProgress.Import(Device.StrokeConditions);
            FireStrokeUpdated();
        }

        /// <summary>
        /// Sensor state changes carry no data for the record; they only notify listeners.
        /// </summary>
        private void Device_OnSensorStateChanged()
        {
            FireStrokeUpdated();
        }


        private void FireStrokeUpdated()
        {
            if (StrokeUpdated != null)
            {
                StrokeUpdated(_launchMonitorDataInProgress);
            }
        }

        private void FireStrokeComplete()
        {
            if (StrokeComplete != null)
            {
                StrokeComplete(_launchMonitorDataInProgress);
            }
        }

        #endregion

    }



}
