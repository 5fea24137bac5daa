/*
 * Tracks whether an Apple device is connected and raises an event each time that flag flips.
 * StartMonitoring runs setup on a thread-pool task. That setup drops any previous watch, seeds the
 * flag with a direct query, then registers arrival and removal callbacks with the source and
 * stores the returned handle under the lock. An arrival sets the flag to true outright, while a
 * removal re-queries, so the flag follows whatever the source still reports. Every change goes
 * through UpdateState. Dispose marks the instance disposed before stopping, so a start racing with
 * it throws away the new watch.
 */
namespace MelraLin.Video.MobileCamera.Transport
{
    public sealed class AppleDeviceDetector : IDisposable
    {
        private readonly IAppleDeviceSource _source;
        private readonly Lock _stateLock = new();
        private IDisposable? _watch;
        private bool _isAppleDeviceConnected;
        private bool _isDisposed;

        public AppleDeviceDetector()
            : this(new WmiAppleDeviceSource())
        {
        }

        /// <summary>
        /// Lets the query and the watch come from any IAppleDeviceSource instead of the WMI-backed
        /// one.
        /// </summary>
        internal AppleDeviceDetector(IAppleDeviceSource source)
        {
            _source = source;
        }

        public bool IsAppleDeviceConnected
        {
            get
            {
                lock (_stateLock)
                {
                    return _isAppleDeviceConnected;
                }
            }
        }

        public event EventHandler<bool>? AppleDeviceConnectionChanged;

        /// <summary>
        /// Returns before monitoring is in place; StartMonitoringAsync logs any failure instead of
        /// throwing it to the caller.
        /// </summary>
        public void StartMonitoring()
        {
            _ = StartMonitoringAsync();
        }

        internal async Task StartMonitoringAsync()
        {
            try
            {
                await Task.Run(StartMonitoringCore)
                    .ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                global::MotionCatalyst.Logging.Log.Video.Warn(ex, "Failed to start Apple USB device monitoring");
            }
        }

        private void StartMonitoringCore()
        {
            // Stops first so that a repeated start disposes the old watch instead of holding two
            // registrations.
            StopMonitoring();
            if (_isDisposed)
            {
                return;
            }

            // Seeding before watching means a device that is already plugged in raises the event
            // once, with true.
            UpdateState(QueryConnected());

            try
            {
                IDisposable watch = _source.Watch(OnDeviceArrived, OnDeviceRemoved);
                lock (_stateLock)
                {
                    // If Dispose ran while Watch was being set up, the new handle is released here
                    // rather than stored where nothing would dispose it.
                    if (_isDisposed)
                    {
                        watch.Dispose();
                        return;
                    }
                    _watch = watch;
                }
            }
            catch (Exception ex)
            {
                global::MotionCatalyst.Logging.Log.Video.Warn(ex, "Failed to start Apple USB device monitoring");
            }
        }

        public void StopMonitoring()
        {
            IDisposable? watch;
            // The handle is swapped for null under the lock and disposed outside it, so a second
            // call finds null and does nothing.
            lock (_stateLock)
            {
                watch = _watch;
                _watch = null;
            }
            try
            {
                watch?.Dispose();
            }
            catch (Exception ex)
            {
                global::MotionCatalyst.Logging.Log.Video.Warn(ex, "Error stopping Apple USB device monitoring");
            }
        }

        private bool QueryConnected()
        {
            try
            {
                // A failing query counts as "not connected": the caller gets false, not an
                // exception.
                return _source.IsAppleDeviceConnected();
            }
            catch (Exception ex)
            {
                global::MotionCatalyst.Logging.Log.Video.Warn(ex, "Failed to query for Apple USB devices");
                return false;
            }
        }

        private void OnDeviceArrived()
        {
            try
            {
                UpdateState(true);
            }
            catch (Exception ex)
            {
                global::MotionCatalyst.Logging.Log.Video.Warn(ex, "Error handling Apple device arrival");
            }
        }

        private void OnDeviceRemoved()
        {
            try
            {
                UpdateState(QueryConnected());
            }
            catch (Exception ex)
            {
                global::MotionCatalyst.Logging.Log.Video.Warn(ex, "Error handling Apple device removal");
            }
        }

        /// <summary>
        /// Raises only on a real change. Example: the flag is false and an arrival sets it true,
        /// firing (true); a second arrival finds true == true and returns silently.
        /// </summary>
        private void UpdateState(bool isConnected)
        {
            EventHandler<bool>? handler;
            lock (_stateLock)
            {
                if (_isAppleDeviceConnected == isConnected)
                {
                    return;
                }
                _isAppleDeviceConnected = isConnected;
                handler = AppleDeviceConnectionChanged;
            }
            // Handlers run on the calling thread after the lock is released, so slow handlers
            // don't delay other updates.
            handler?.Invoke(this, isConnected);
        }

        public void Dispose()
        {
            // The flag is set under the lock so a concurrent StartMonitoringCore sees it; later
            // calls return early.
            lock (_stateLock)
            {
                if (_isDisposed)
                {
                    return;
                }
                _isDisposed = true;
            }
            StopMonitoring();
        }
    }
}
