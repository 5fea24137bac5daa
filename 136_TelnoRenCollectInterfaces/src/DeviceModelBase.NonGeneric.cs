/*
 * Base for data device models that tracks whether a device is connected and whether it is enabled,
 * guarding both flags with one lock that callers can also take through SyncRoot. Connectivity is
 * learned only through UpdateConnectivity, which asks the subclass's CheckConnectivity and raises
 * ConnectedChanged on a change. A background TimerThread calls it every two seconds while
 * PollConnectivity is on. Setting IsEnabled raises EnabledChanged and then asks the subclass,
 * through TryEnable, to switch the hardware on or off. Events are raised while the lock is held,
 * so handlers run inside it.
 */
using System;
using MelraLin.MotionCatalyst.DomainModel.Text;
using TelnoRen.Common;
using TelnoRen.Common.Interfaces;
using TelnoRen.Services.Logging;
using TelnoRen.Utilities.Threads;
namespace TelnoRen.Collect.Interfaces
{
    public abstract class DeviceModelBase :
        IDataDeviceModel
    {
        private readonly object _syncRoot = new object();
        private readonly TimerThread _connectivityPollTimer;
        /// <summary>
        /// Interval between background connectivity checks made by the timer.
        /// </summary>
        private readonly TimeSpan _pollPeriod = TimeSpan.FromSeconds(2.0);
        private bool _isConnected;
        private bool _isEnabled;
        private bool _pollConnectivity;

        /// <summary>
        /// When false, the PollConnectivity setter ignores every request, so the timer stays
        /// stopped.
        /// </summary>
        protected abstract bool RequiresConnectivityPolling { get; }

        public event Action<IDataDeviceModel> ConnectedChanged;

        public event Action<IDataDeviceModel> EnabledChanged;

        protected DeviceModelBase()
        {
            Log.Collect.Info("Creating device model for " + DeviceTypeName);

            // The timer is created here and only runs once PollConnectivity is set.
            _connectivityPollTimer = new TimerThread(DeviceTypeName + " model timer", _pollPeriod, ConnectivityPollTimerElapsed);
            if (_pollConnectivity)
                _connectivityPollTimer.Start();
        }

        public string DeviceTypeName
        {
            get
            {
                return StringEnum.GetStringValue(DeviceType);
            }
        }

        public abstract DeviceType DeviceType { get; }

        public abstract void Dispose();

        public bool IsEnabled
        {
            get
            {
                lock (_syncRoot)
                {
                    return _isEnabled;
                }
            }
            set
            {
                lock (_syncRoot)
                {
                    // Setting the same value again returns early, so no event fires and TryEnable
                    // is not called twice.
                    if (_isEnabled == value)
                        return;

                    if (value)
                        Log.Collect.Debug("Enabling " + DeviceTypeName);
                    else
                        Log.Collect.Debug("Disabling " + DeviceTypeName);

                    _isEnabled = value;
                    FireEnabledChanged();

                    // Enabling switches hardware on only when already connected; disabling always
                    // calls TryEnable(false). Becoming connected later does not call TryEnable by
                    // itself.
                    if (_isEnabled)
                    {
                        if (IsConnected)
                            TryEnable(true);
                    }
                    else
                    {
                        TryEnable(false);
                    }
                }

            }
        }

        protected abstract bool TryEnable(bool doEnable);

        public bool IsConnected
        {
            get
            {
                lock (_syncRoot)
                {
                    return _isConnected;
                }
            }
            // Private: the flag changes only through UpdateConnectivity, and ConnectedChanged
            // fires only on a real change.
            private set
            {
                lock (_syncRoot)
                {
                    if (_isConnected == value)
                        return;

                    _isConnected = value;
                    FireConnectedChanged();
                }
            }
        }

        public bool PollConnectivity
        {
            get
            {
                lock (_syncRoot)
                {
                    return _pollConnectivity;
                }
            }
            set
            {
                lock (_syncRoot)
                {
                    if (!RequiresConnectivityPolling)
                        return;


                    if (_pollConnectivity == value)
                        return;

                    _pollConnectivity = value;
                    if (_pollConnectivity)
                        _connectivityPollTimer.Start();
                    else
                        _connectivityPollTimer.Stop();
                }
            }
        }

        /// <summary>
        /// Same object this class locks on, so callers can hold it across several property reads or
        /// writes and see them as one step.
        /// </summary>
        public object SyncRoot
        {
            get { return _syncRoot; }
        }

        protected void FireConnectedChanged()
        {
            // Copying the delegate first means a handler removed on another thread between the
            // null check and the call cannot cause a null invocation.
            var temp = ConnectedChanged;
            if (temp != null)
                temp(this);
        }

        protected void FireEnabledChanged()
        {
            var temp = EnabledChanged;
            if (temp != null)
                temp(this);
        }

        private void ConnectivityPollTimerElapsed()
        {
            // Monitor locks are reentrant, so UpdateConnectivity can take the same lock again on
            // this thread.
            lock (_syncRoot)
            {
                UpdateConnectivity();
            }
        }

        public void UpdateConnectivity()
        {
            lock (_syncRoot)
            {
                // CheckConnectivity runs while the lock is held, so a slow check blocks IsEnabled
                // and IsConnected for other threads until it returns.
                var connection = CheckConnectivity();
                if (IsConnected != connection)
                    IsConnected = connection;
            }
        }

        protected abstract bool CheckConnectivity();

    }

}
