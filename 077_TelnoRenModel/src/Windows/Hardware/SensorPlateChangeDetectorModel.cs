using DynamicData;

using MelraLin.Collect.Core.ForcePlate;

using MotionCatalyst.Logging;

using TelnoRen.Model.Interfaces.Hardware;
using TelnoRen.Utilities;

using System;
using System.Reactive.Subjects;
using System.Reactive.Linq;
using System.Threading;

using MelraLin.Win32.DeviceManagement.DeviceClasses;
using MelraLin.Win32.SystemEnvironment;

namespace TelnoRen.Model.Windows.Hardware
{
    /// <summary>
    /// Allows clients to subscribe to determine if the <see cref="ISensorPlateChangeDetectorModel"/> thinks there are possible new sensor plates connected or that have changed from using one upload endpoint to another.
    /// </summary>
    public sealed class SensorPlateChangeDetectorModel : ISensorPlateChangeDetectorModel
    {
        private const string WindowsDevicesErrorMessage = "SensorPlateChangeDetector.ctor(): Error when listening on the WindowsDevices property";

        private readonly DisposableGroup _disposables;
        private readonly TimeSpan _defaultMaxWaitTimeInMsForChanges = TimeSpan.FromSeconds(30);
        private readonly TimeSpan _maxWaitTimeForChanges;
        private readonly BehaviorSubject<bool> _sensorPlateChangeInProgress;
        private readonly object _syncLock = new object();

        private IDisposable _pendingTimerSubscription;

        /// <summary>
        /// Construction for <see cref="SensorPlateChangeDetectorModel"/>.
        /// </summary>
        public SensorPlateChangeDetectorModel( IForceDeviceConnectivityModel modelConnectivity, IWindowsDeviceModel windowsDeviceModel)
        {
            ArgumentNullException.ThrowIfNull(modelConnectivity, nameof(modelConnectivity));

            _maxWaitTimeForChanges = _defaultMaxWaitTimeInMsForChanges;

            _disposables = new DisposableGroup();

            _sensorPlateChangeInProgress = new BehaviorSubject<bool>(false);

            _disposables.Add(windowsDeviceModel
                             // Only monitor for particular changes.  
                             .CreateDeviceChangeSet( DeviceInterfaceClasses.UsbDevice, FilterDevice )
                             .SubCatchLog( ProcessWindowsDeviceChanges ) );

            _disposables.Add(modelConnectivity.AvailableDevices.Connect()
                                              .Subscribe( ProcessForcePlateConnectivityChange ) );
        }

        /// <summary>
        /// Only USB devices named "USB Serial Converter" are watched, matched without regard to
        /// case. Other USB arrivals never start the timer.
        /// </summary>
        private static bool FilterDevice(DeviceInfo deviceInfo) =>
            deviceInfo.FriendlyNameOrDescription.Equals("USB Serial Converter", StringComparison.OrdinalIgnoreCase);

        /// <inheritdoc/>
        public IObservable<bool> SensorPlateChangeInProgress => _sensorPlateChangeInProgress;

        /// <inheritdoc/>
        public void Dispose()
        {
            // The timer is disposed first so that its callback cannot push a value into the
            // subject after the subject has been disposed.
            _pendingTimerSubscription?.Dispose();
            _disposables.Dispose();
            _sensorPlateChangeInProgress.Dispose();
        }

        void ProcessForcePlateConnectivityChange(IChangeSet<ForcePlateIdentifier> deviceChanges)
        {
            Log.Collect.Debug($"Processing force plate change. {deviceChanges}");

            // As soon as we see change take place, attempt to stop timer from running.
            // Expectation is that when the device appears again within its window, it shouldn't trigger a display to the user that we assume a new sensor plate has been attached.
            lock( _syncLock )
            {
                _pendingTimerSubscription?.Dispose();
                _pendingTimerSubscription = null;
            }

            // Any force plate change, including an addition or a removal, cancels the pending
            // timeout and reports that no plate change is in progress.
            _sensorPlateChangeInProgress.OnNext(false);
        }

        void ProcessWindowsDeviceChanges( IChangeSet<DeviceInfo> deviceChanges )
        {
            foreach( Change<DeviceInfo> deviceChange in deviceChanges )
            {
                Log.Collect.Debug($"{deviceChange}");

                // Only arrivals matter here. Removals and other reasons are ignored, so unplugging
                // alone never raises the flag.
                if( deviceChange.Reason == ListChangeReason.Add )
                {
                    lock( _syncLock )
                    {
                        // Each new arrival restarts the 30 second window instead of stacking
                        // timers, so the latest arrival decides when the timeout fires.
                        _pendingTimerSubscription?.Dispose();
                        _pendingTimerSubscription = Observable.Timer(_maxWaitTimeForChanges).Subscribe( _ =>
                        {
                            Log.Collect.Debug("Triggering timeout subscription");

                            // Clearing happens under the same lock as creation. However, a newer
                            // timer installed between the tick and this point would have its
                            // handle overwritten with null without being disposed.
                            lock( _syncLock )
                            {
                                _pendingTimerSubscription = null;
                            }

                            _sensorPlateChangeInProgress.OnNext(false);
                        } );
                    }

                    // This is published after the lock is released. If the force plate reports a
                    // change before the timer fires, the flag is cleared early and no timeout
                    // notification follows.
                    _sensorPlateChangeInProgress.OnNext(true);
                }
            }
        }
    }
}
