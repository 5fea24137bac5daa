using System;
using TelnoRen.Common;
using TelnoRen.Common.Interfaces;
using TelnoRen.Services.Logging;
using TelnoRen.Utilities.Threads;

namespace TelnoRen.Collect.Interfaces
{
    /// <summary>
    /// Tracks connected and enabled state for one device, and polls connectivity on a timer when
    /// the subclass asks for it.
    /// </summary>
    public abstract class DataAgnosticDeviceModelBase : IDataAgnosticDeviceModel
    {
        /// <summary>
        /// Connectivity changes and the polling flag are guarded by this lock; callers reading
        /// connected state can take it through SyncRoot.
        /// </summary>
        private readonly object _syncRoot = new object();
        private readonly TimerThread _connectivityPollTimer;
        /// <summary>
        /// The poll timer fires every 2 seconds.
        /// </summary>
        private readonly TimeSpan _pollPeriod = TimeSpan.FromSeconds(2.0);

        private bool _isConnected;
        private bool _isEnabled;
        private bool _pollConnectivity;


        protected DataAgnosticDeviceModelBase()
        {
            // DeviceType is abstract, and this runs before the subclass constructor, so its getter
            // must not depend on subclass fields set there.
            Log.Collect.Debug("DataAgnosticDeviceModelBase.DataAgnosticDeviceModelBase(): Creating device model for " + DeviceTypeName);
            // The timer needs DeviceTypeName, so it is created here, before PollConnectivity
            // starts it.
            _connectivityPollTimer = new TimerThread(DeviceTypeName + " model timer", _pollPeriod, ConnectivityPollTimerElapsed);
            // The flag starts false, so this set is a real change and starts the timer when
            // RequiresConnectivityPolling is true.
            PollConnectivity = true;        // By default this is true.
        }


        public object SyncRoot { get { return _syncRoot; } }

        public abstract DeviceType DeviceType { get; }

        public string DeviceTypeName { get { return DeviceType.GetStringValue(); } }

        public abstract void Dispose();


        public event EventHandler ConnectedChanged;
        public event EventHandler EnabledChanged;

        public abstract IDataAgnosticDevice Device { get; }


        private void RaiseConnectedChanged()
        {
            EventHandler handler = ConnectedChanged;
            // The sender is this model and the event args are null, not EventArgs.Empty.
            if (handler != null) handler(this, null);
        }

        private void RaiseEnabledChanged()
        {
            EventHandler handler = EnabledChanged;
            if (handler != null) handler(this, null);
        }


        protected abstract bool TryEnable(bool doEnable);

        /// <summary>
        /// This flag tells the base class to tell us to do polling
        /// </summary>
        protected abstract bool RequiresConnectivityPolling { get; }

        /// <summary>
        /// This tells the client to check for connectivity
        /// </summary>
        protected abstract bool CheckConnectivity();

        /// <summary>
        /// Runs on the timer thread. A tick may still arrive just after polling was switched off,
        /// which is why the flag is checked again here.
        /// </summary>
        private void ConnectivityPollTimerElapsed()
        {
            // If poll isn't supposed to be done, ignore this event.
            if (!PollConnectivity)
            {
                Log.Collect.DebugFormat("DataAgnosticDeviceModelBase.ConnectivityPollTimerElapsed(): Ignoring poll timer event of device model {0}. It should have been stopped by now.", this);
                return;
            }

            // Lock the sync root whilst we modify the connectivity. Anyone trying to use connected state will also lock this object and wait for us to finish.
            lock(SyncRoot)
            {
                UpdateConnectivity();
            }
        }

        /// <summary>
        /// Public so a caller can force a check now; it takes the same lock as the poll timer, so
        /// checks never overlap.
        /// </summary>
        public void UpdateConnectivity()
        {
            // Lock the sync root whilst we modify the connectivity. Anyone trying to use connected state will also lock this object and wait for us to finish.
            lock(SyncRoot)
            {
                IsConnected = CheckConnectivity();
            }
        }

        public bool IsEnabled
        {
            get { return _isEnabled; }

            set
            {
                // Setting the same value again does nothing: no event and no TryEnable call.
                if (_isEnabled == value) return;
                Log.Collect.InfoFormat("DataAgnosticDeviceModelBase[{0}].IsEnabled(): Changed to {1}.", DeviceTypeName, value);

                _isEnabled = value;

                // A failing EnabledChanged handler is logged and swallowed so the enable or
                // disable below still happens.
                try
                {
                    RaiseEnabledChanged();
                }
                catch (Exception)
                {
                    Log.Collect.Error("DataAgnosticDeviceModelBase.IsEnabled(): Error raising EnabledChanged event.");
                }

                // Enabling while disconnected only records the flag; TryEnable's result is ignored
                // in both branches.
                if (_isEnabled)
                {
                    // If we're connected, enable.
                    if (IsConnected) TryEnable(true);
                }
                else
                {
                    // Disable for any reason.
                    TryEnable(false);
                }
            }
        }

        public bool IsConnected
        {
            get { return _isConnected; }

            // ConnectedChanged is raised while the lock is held, so handlers that block delay
            // polling and other lock users.
            private set
            {
                // Should be happening within a locked area anyway, but let's do it to make 100% sure.
                lock(SyncRoot)
                {
                    if (_isConnected == value) return;
                    Log.Collect.InfoFormat("DataAgnosticDeviceModelBase[{0}].IsConnected: Changed to {1}", DeviceTypeName, value);
                    _isConnected = value;
                    RaiseConnectedChanged();
                }
            }
        }

        /// <summary>
        /// Gets and sets the flag indicating whether or not connectivity is polled.
        /// </summary>
        public bool PollConnectivity
        {
            get { return _pollConnectivity; }

            set
            {
                // Should be happening within a locked area anyway, but let's do it to make 100% sure.
                lock (SyncRoot)
                {
                    if (_pollConnectivity == value) return;
                    _pollConnectivity = value;

                    // Don't do anything with timer if we don't poll connectivity.
                    if (!RequiresConnectivityPolling) return;

                    // If we're polling, start the timer, otherwise stop.
                    if (_pollConnectivity)
                    {
                        _connectivityPollTimer.Start();
                    }
                    else
                    {
                        _connectivityPollTimer.Stop();
                    }
                }
            }
        }

        public abstract void OnApplicationStartup();
        public abstract void OnApplicationExiting();
    }
}
