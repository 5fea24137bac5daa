/*
 * Tracks which bound device models are enabled but not connected, sorting each into a conflicted
 * list or a resolved list and exposing an overall Conflicted or Resolved state. The constructor
 * binds the force plate, launch monitor and pressure pad from the supplied hardware devices. Bind
 * subscribes to each model's EnabledChanged and ConnectedChanged, so Model_StateChanged
 * reclassifies the sender and recomputes State on every change. Disable and
 * IgnoreDisconnectedDevicesForNow are the two ways out of a conflict: switching conflicted devices
 * off, or marking them resolved without touching them. The two lists are guarded by _syncRoot,
 * which is also exposed through SyncRoot, and all events are raised from inside that lock.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TelnoRen.Collect.Interfaces;
using TelnoRen.Common;
using TelnoRen.Model.Interfaces;
using TelnoRen.Services.Logging;

namespace TelnoRen.Model.Data
{
    public class ConnectivityModel : IConnectivityModel
    {
        /// <summary>
        /// Raised by the State setter only when the value actually changes.
        /// </summary>
        public event System.Action<ConnectivityState> ConnectivityChanged;
        public event System.Action<IDataDeviceModel> DeviceDisconnected;
        public event System.Action<IDataDeviceModel> DeviceReconnected;
        public event System.Action ConflictStarted;
        public event System.Action ConflictResolved;

        /// <summary>
        /// Guards the resolved and conflicted lists; exposed through SyncRoot so callers can take
        /// the same lock.
        /// </summary>
        private readonly object _syncRoot = new object();

        /// <summary>
        /// The lists are created before the Bind calls because Bind and Model_StateChanged use them
        /// at once; a null device from devices is skipped by Bind.
        /// </summary>
        public ConnectivityModel(IHardwareDevices devices)
        {
            _devices = devices;
            lock (_syncRoot)
            {
                _monitoredDevices = new List<IDataDeviceModel>();
                _resolvedDevices = new List<IDataDeviceModel>();
                _conflictedDevices = new List<IDataDeviceModel>();
            }

            Bind(devices.ForcePlate);
            Bind(devices.LaunchMonitor);
            Bind(devices.PressurePad);
        }

        public object SyncRoot { get { return _syncRoot; } }

        /// <summary>
        /// Assigning the current value is a no-op and raises nothing.
        /// </summary>
        public ConnectivityState State
        {
            get
            {
                return _state;
            }
            private set
            {
                if (_state == value)
                {
                    return;
                }

                _state = value;

                if (ConnectivityChanged != null)
                {
                    ConnectivityChanged(value);
                }
            }
        }

        /// <summary>
        /// Returns the IsConnected flag of the model bound for this type, and Bind allows only one
        /// model per type; a type that was never bound counts as not connected.
        /// </summary>
        public bool IsConnected(TelnoRen.Common.DeviceType type)
        {
            if (_monitoredDevices == null)
            {
                return false;
            }

            foreach (var model in _monitoredDevices)
            {
                if (type == model.DeviceType)
                {
                    return model.IsConnected;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the live list, not a copy; the lock covers only fetching the reference, so later
        /// moves made by Model_StateChanged show up in the caller's collection.
        /// </summary>
        public ICollection<IDataDeviceModel> GetResolvedDevices()
        {
            lock (_syncRoot)
            {
                return _resolvedDevices;
            }
        }

        public ICollection<IDataDeviceModel> GetConflictedDevices()
        {
            lock (_syncRoot)
            {
                return _conflictedDevices;
            }
        }

        /// <summary>
        /// Binding the same instance twice does nothing, while binding a different model of an
        /// already monitored type throws. The poll flag is pushed down first, then the model is
        /// classified once, which may already raise ConflictStarted and ConnectivityChanged, and
        /// only after that are the change handlers attached.
        /// </summary>
        public void Bind(IDataDeviceModel model)
        {
            if (model == null)
            {
                return;
            }

            if (_monitoredDevices.Contains(model))
            {
                return;
            }

            if (_monitoredDevices.Any(myModel => myModel.DeviceType == model.DeviceType))
            {
                throw new System.NotImplementedException("Trying to bind a device model of type [" + model.DeviceType + "] twice! This is not supported.");
            }

            model.PollConnectivity = PollConnectivity;
            _monitoredDevices.Add(model);
            Model_StateChanged(model);
            model.EnabledChanged += Model_StateChanged;
            model.ConnectedChanged += Model_StateChanged;
        }

        /// <summary>
        /// Conflicted means enabled but not connected: enabled=true, connected=false goes to the
        /// conflicted list, while enabled=false, connected=false goes to resolved. State is
        /// recomputed after every move, so ConnectivityChanged fires when the first device
        /// conflicts or the last one resolves.
        /// </summary>
        private void Model_StateChanged(IDataDeviceModel sender)
        {
            if (sender.IsEnabled && !sender.IsConnected)
            {
                SetDeviceConflicted(sender);
            }
            else
            {
                SetDeviceResolved(sender);
            }

            State = IsConflicted
                ? ConnectivityState.Conflicted
                : ConnectivityState.Resolved;
        }

        /// <summary>
        /// A new value is copied to every monitored model; models bound later receive the current
        /// value in Bind.
        /// </summary>
        public bool PollConnectivity
        {
            get
            {
                return _pollConnectivity;
            }
            set
            {
                if (_pollConnectivity == value)
                {
                    return;
                }

                _pollConnectivity = value;
                foreach (var model in _monitoredDevices)
                {
                    model.PollConnectivity = value;
                }
            }
        }

        /// <summary>
        /// True while at least one device sits in the conflicted list.
        /// </summary>
        public bool IsConflicted
        {
            get
            {
                lock (_syncRoot)
                {
                    return _conflictedDevices != null && _conflictedDevices.Count > 0;
                }
            }
        }

        /// <summary>
        /// wasConflicted is read before the model moves. DeviceReconnected therefore fires on any
        /// resolve while some conflict existed, even for a model that was not itself conflicted,
        /// and ConflictResolved fires only when this call empties the conflicted list.
        /// </summary>
        private void SetDeviceResolved(IDataDeviceModel model)
        {
            lock (_syncRoot)
            {
                var wasConflicted = IsConflicted;

                if (!_resolvedDevices.Contains(model))
                {
                    _resolvedDevices.Add(model);
                }

                if (_conflictedDevices.Contains(model))
                {
                    _conflictedDevices.Remove(model);
                }

                if (wasConflicted)
                {
                    if (DeviceReconnected != null)
                    {
                        DeviceReconnected(model);
                    }

                    if (!IsConflicted)
                    {
                        var resolution = model.IsEnabled ? "reconnected" : "disabled";
                        Log.Debug(model.DeviceTypeName + " connectivity resolved, the device was " + resolution);
                        if (ConflictResolved != null)
                        {
                            ConflictResolved();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// ConflictStarted fires only on the transition from no conflicts to one.
        /// DeviceDisconnected fires on every call, including repeats for a model already in the
        /// conflicted list.
        /// </summary>
        private void SetDeviceConflicted(IDataDeviceModel model)
        {
            lock (_syncRoot)
            {
                var wasConflicted = IsConflicted;

                if (!_conflictedDevices.Contains(model))
                {
                    _conflictedDevices.Add(model);
                }

                if (_resolvedDevices.Contains(model))
                {
                    _resolvedDevices.Remove(model);
                }

                if (!wasConflicted && IsConflicted)
                {
                    Log.Debug(model.DeviceTypeName + " disconnected. The user needs to manually resolve this conflict.");
                    if (ConflictStarted != null)
                    {
                        ConflictStarted();
                    }
                }

                if (DeviceDisconnected != null)
                {
                    DeviceDisconnected(model);
                }
            }
        }

        /// <summary>
        /// The same test Model_StateChanged applies, plus a null check.
        /// </summary>
        private static bool IsConnectionMissing(IDataDeviceModel model)
        {
            return model != null && model.IsEnabled && !model.IsConnected;
        }

        /// <summary>
        /// The lock is reentrant, so handlers that run on this thread during the loop and call back
        /// into SetDeviceResolved can take it again.
        /// </summary>
        public void Disable()
        {
            lock (_syncRoot)
            {
                // Only conflicted devices are switched off; each disabled device should then raise
                // EnabledChanged and move to the resolved list through Model_StateChanged, so a
                // copy of the list is indexed rather than the list itself.
                var conflictedDevices = new List<IDataDeviceModel>(_conflictedDevices);
                for (int i = 0; i < conflictedDevices.Count; i++)
                {
                    IDataDeviceModel device = conflictedDevices[i];
                    device.IsEnabled = false;
                }
            }
        }

        /// <summary>
        /// Moves every conflicted model to resolved without changing its enabled or connected
        /// flags, so the next change event from such a device can make it conflicted again.
        /// SetDeviceResolved does not touch State, so State is recomputed here.
        /// </summary>
        public void IgnoreDisconnectedDevicesForNow()
        {
            lock (_syncRoot)
            {
                // A copy is needed because SetDeviceResolved removes entries from
                // _conflictedDevices during the loop, and enumerating the live list would then
                // throw.
                var conflictedDevices = new List<IDataDeviceModel>(_conflictedDevices);
                foreach (var model in conflictedDevices)
                {
                    SetDeviceResolved(model);
                }

                State = IsConflicted
                    ? ConnectivityState.Conflicted
                    : ConnectivityState.Resolved;
            }
        }

        /// <summary>
        /// Reports only whether a model of this type was bound, not whether it is connected.
        /// </summary>
        public bool IsMonitoring(DeviceType type)
        {
            return _monitoredDevices.Any(model => model.DeviceType == type);
        }

        /// <summary>
        /// Every bound model, at most one per DeviceType as enforced by Bind.
        /// </summary>
        private readonly ICollection<IDataDeviceModel> _monitoredDevices;
        private ConnectivityState _state;
        private bool _pollConnectivity;
        private readonly List<IDataDeviceModel> _resolvedDevices;
        private readonly List<IDataDeviceModel> _conflictedDevices;
        private readonly IHardwareDevices _devices;
    }
}
