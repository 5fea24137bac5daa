namespace TelnoRen.Model
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reactive.Disposables;
    using System.Reactive.Linq;
    using DynamicData;
    using MelraLin.Collect.Core;
    using MelraLin.Collect.Core.LaunchMonitor;
    using MelraLin.MotionCatalyst.DomainModel.Collect;
    using DeviceType = MelraLin.MotionCatalyst.DomainModel.Collect.DeviceType;
    using ReactiveUI;
    using TelnoRen.Model.Interfaces;
    using TelnoRen.Model.ProgramSettings.Program;
    using TelnoRen.Services.Logging;

    /// <summary>
    /// This component keeps track of the connectivity state of all connected hardware devices.
    /// </summary>
    public class ConnectivityModel : IConnectivityModel, IDisposable
    {
        private readonly IObservableList<BoundDevice> _boundModels;
        private readonly List<IDataDeviceModel> _conflictedDevices;
        private readonly NotificationSettings _notificationSettings;
        private readonly object _syncRoot = new object();
        private bool _isDisposed;
        private ConnectivityState _state;

        public ConnectivityModel(NotificationSettings notificationSettings, IHardwareDevicesAggregatorModel hardwareDevicesAggregatorModel)
        {
            if (hardwareDevicesAggregatorModel == null)
            {
                throw new ArgumentNullException(nameof(hardwareDevicesAggregatorModel));
            }

            _notificationSettings = notificationSettings ?? throw new ArgumentNullException(nameof(notificationSettings));
            _conflictedDevices = new List<IDataDeviceModel>();
            // Built last because the Transform constructs a BoundDevice per device right away, and
            // each one calls back into this instance, which needs _notificationSettings and
            // _conflictedDevices already set.
            _boundModels = hardwareDevicesAggregatorModel.Devices
                .Connect()
                .Transform(device => new BoundDevice(this, device))
                .DisposeMany()
                .AsObservableList();
        }

        public event Action ConflictResolved;

        public event Action ConflictStarted;

        public event Action<ConnectivityState> ConnectivityChanged;

        public event Action<IDataDeviceModel> DeviceDisconnected;

        public event Action<IDataDeviceModel> DeviceReconnected;

        /// <summary>
        /// Reads a locked snapshot, so it can be called from inside _syncRoot as well (Monitor is
        /// reentrant).
        /// </summary>
        public bool IsConflicted => CheckAnyConflictedDevices(GetConflictedDevices());

        public ConnectivityState State
        {
            get => _state;
            // Raises ConnectivityChanged only on a real change, so repeated rechecks with the same
            // outcome stay silent.
            private set
            {
                if (_state == value)
                {
                    return;
                }
                _state = value;
                ConnectivityChanged?.Invoke(value);
            }
        }

        /// <summary>
        /// Disables all disconnected conflicting devices that are logged into SC OL.
        /// </summary>
        public void Disable()
        {
            // Iterates a copy, so the list may change while looping. Setting IsEnabled to false
            // makes the BoundDevice IsEnabled subscription rerun the check, which clears that
            // device's conflict.
            foreach (var device in GetConflictedDevices())
            {
                device.IsEnabled = false;
            }
        }

        public void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }
            // The flag is set in finally so a throwing dispose is not retried; a second call does
            // nothing.
            try
            {
                _boundModels.Dispose();
            }
            finally
            {
                _isDisposed = true;
            }
        }
        
        /// <summary>
        /// Gets all of the devices that are conflicted with the local.
        /// </summary>
        public ICollection<IDataDeviceModel> GetConflictedDevices()
        {
            lock (_syncRoot)
            {
                // Returns a copy so callers can enumerate it without holding the lock while
                // conflicts are added or removed.
                return _conflictedDevices.ToList();
            }
        }

        /// <summary>
        /// This method clears out any conflicted devices we've found. The connectivity component will treat disconnected
        /// devices as enabled once more until they have an opportunity to reconnect again.
        /// </summary>
        public void IgnoreDisconnectedDevicesForNow()
        {
            List<IDataDeviceModel> copy;
            lock (_syncRoot)
            {
                // Copied under the lock because ClearDeviceConflict removes from the live list and
                // takes the lock itself; looping over the list directly would throw on
                // modification.
                copy = _conflictedDevices.ToList();
            }

            foreach (var device in copy)
            {
                ClearDeviceConflict(device);
            }

            State = IsConflicted ? ConnectivityState.Conflicted : ConnectivityState.Connected;
        }

        /// <summary>
        /// This method returns true if the connectivity monitor believes the device is connected, but
        /// it is conditional upon the device type being currently monitored.
        /// </summary>
        public bool IsConnected(DeviceType type)
        {
            // False when the type is not monitored. If several devices share a type, only the
            // first one counts.
            // The device models carry Collect.Core's DeviceType; its members have the same values
            // as the DomainModel one this interface takes.
            var model = GetMonitoredDevices().FirstOrDefault(d => (DeviceType)d.DeviceType == type);
            return model != null && model.IsConnected;
        }

        /// <summary>
        /// This method returns true if we're actively monitoring the specified device type.
        /// </summary>
        public bool IsMonitoring(DeviceType type)
        {
            return GetMonitoredDevices().Any(model => (DeviceType)model.DeviceType == type);
        }

        /// <summary>
        /// This method forces a recheck of connectivity for all devices currently marked as having a conflict.
        /// </summary>
        public void RecheckConnectivity()
        {
            Log.Model.Debug("Forcing a recheck of connectivity for all monitored device models.");
            // Runs the check for every bound device, not only conflicted ones, and recomputes
            // State at the end.
            foreach (var model in GetMonitoredDevices())
            {
                DeviceEnabledOrConnectedChanged(model);
            }
        }

        private static bool CheckAnyConflictedDevices(ICollection<IDataDeviceModel> conflictedDevices)
        {
            return conflictedDevices != null && conflictedDevices.Count > 0;
        }

        private void ClearDeviceConflict(IDataDeviceModel model)
        {
            bool didClear;
            lock (_syncRoot)
            {
                // If there are no conflicts, there's nothing to worry about.
                if (!CheckAnyConflictedDevices(_conflictedDevices))
                {
                    return;
                }

                // We know we have conflicts. If this device isn't one, then we don't care about it.
                if (!_conflictedDevices.Remove(model))
                {
                    return;
                }

                // Now we report whether any conflicts remain.
                didClear = !CheckAnyConflictedDevices(_conflictedDevices);
            }

            // Report that the device has been manually reconnected.
            RaiseDeviceReconnected(model);

            // If there are still conflicts, don't report a resolution.
            if (!didClear)
            {
                return;
            }

            // We may have reconnected, or we may have disabled a model in local only when a person manually reconnected it
            // after it was disabled in SC OL. But it doesn't matter which, there are no more known conflicts, and since we've
            // disabled the last remaining one causing the conflict, we can treat this as no longer in a conflicted state.
            var deviceState = model.IsEnabled ? "reconnected" : "disabled";
            Log.Model.Info($"{model.DeviceTypeName} conflict resolved, the device was {deviceState}.");

            // And now we raise the conflict cleared event that is observed as indicating the end of a conflict.
            RaiseConflictResolved();
        }

        private void DeviceEnabledOrConnectedChanged(IDataDeviceModel deviceModel)
        {
            // Only an enabled device that is not connected can become conflicted; every other
            // combination goes to ClearDeviceConflict.
            if (deviceModel.IsEnabled && !deviceModel.IsConnected)
            {
                var marked = false;
                if (deviceModel is ILaunchMonitorModel lm)
                {
                    // A launch monitor of type None, or any launch monitor while the suppress
                    // setting is on, is never added to the conflicts.
                    marked = lm.LaunchMonitorType == LaunchMonitorType.None || _notificationSettings.SuppressLaunchMonitorDisconnected;
                }

                if (!marked)
                {
                    // We're here because the device is in fact disconnected. But SC OL said it was enabled and therefore any SC MC alerting
                    // and attempting to actively connect the device should have happened by now if the device was responsive to our
                    // attempt to connect to it.
                    SetDeviceConflicted(deviceModel);
                }
            }
            else
            {
                ClearDeviceConflict(deviceModel);
            }

            // Recomputed after every check, so State always follows the current contents of the
            // conflict list.
            State = IsConflicted ? ConnectivityState.Conflicted : ConnectivityState.Connected;
        }

        private IEnumerable<IDataDeviceModel> GetMonitoredDevices()
        {
            lock (_syncRoot)
            {
                return _boundModels.Items.Select(v => v.Device);
            }
        }

        private void RaiseConflictResolved()
        {
            ConflictResolved?.Invoke();
        }

        private void RaiseConflictStarted()
        {
            ConflictStarted?.Invoke();
        }

        private void RaiseDeviceDisconnected(IDataDeviceModel model)
        {
            DeviceDisconnected?.Invoke(model);
        }

        private void RaiseDeviceReconnected(IDataDeviceModel model)
        {
            DeviceReconnected?.Invoke(model);
        }

        private void SetDeviceConflicted(IDataDeviceModel model)
        {
            // Safely add the device to a list of conflicts.
            var conflictStarted = false;
            lock (_syncRoot)
            {
                // Store off whether the previous state was conflicted, but not this particular device.
                var previouslyConflictedForNotConnectedReasons = IsConflicted;

                // Add the device to the list of conflicts
                if (!_conflictedDevices.Contains(model))
                {
                    _conflictedDevices.Add(model);
                }

                // If the state changed to conflicted from previously being not conflicted, report it.
                if (!previouslyConflictedForNotConnectedReasons && IsConflicted)
                {
                    Log.Model.Info($"{model.DeviceTypeName} disconnected. The user needs to manually resolve this conflict.");
                    conflictStarted = true;
                }
            }

            // If a conflict started, raise the event
            if (conflictStarted)
            {
                // DeviceDisconnected below is raised on every call, even for a device that was
                // already in the list.
                RaiseConflictStarted();
            }

            // Raise the device was disconnected event that is observed as indicating the beginning of a conflict or a disconnection.
            RaiseDeviceDisconnected(model);
        }

        /// <summary>
        /// This class monitors changes in connectivity state of a device and sets the overall connectivity model state
        /// accordingly.
        /// </summary>
        private class BoundDevice : IDisposable
        {
            private readonly CompositeDisposable _cd = new CompositeDisposable();
            private readonly ConnectivityModel _connectivityModel;
            private bool _isDisposed;

            public BoundDevice(ConnectivityModel connectivityModel, IDataDeviceModel device)
            {
                _connectivityModel = connectivityModel;
                Device = device;

                // Set the overall connectivity model state for the device right away, then watch for changes in connected state.
                _connectivityModel.DeviceEnabledOrConnectedChanged(Device);
                // WhenAnyValue also emits the current value when subscribed, so each subscription
                // runs the check once more while binding.
                _cd.Add(Device
                    .WhenAnyValue(v => v.IsConnected)
                    .DistinctUntilChanged()
                    .Subscribe(DeviceEnabledOrConnectedChanged));

                // Watch for changes in enabled state.
                _cd.Add(Device
                    .WhenAnyValue(v => v.IsEnabled)
                    .DistinctUntilChanged()
                    .Subscribe(DeviceEnabledOrConnectedChanged));
            }

            public IDataDeviceModel Device { get; }

            public void Dispose()
            {
                if (_isDisposed)
                {
                    return;
                }
                try
                {
                    _cd.Dispose();
                }
                finally
                {
                    _isDisposed = true;
                }
            }

            /// <summary>
            /// The value is ignored; both subscriptions share this handler, and the check reads
            /// IsEnabled and IsConnected from the device itself.
            /// </summary>
            private void DeviceEnabledOrConnectedChanged(bool enabled)
            {
                _connectivityModel.DeviceEnabledOrConnectedChanged(Device);
            }
        }
    }
}
