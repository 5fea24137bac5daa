/*
 * Tracks whether a sensor plate change is underway by combining USB device changes from the
 * Windows device model, filtered by FilterDevice, with change sets from the force plate device
 * list. Each USB add raises the flag to true. Any force plate change set, or a 30-second timer
 * started per add, sets it back to false. Subscriptions and timers share one CompositeDisposable,
 * released by Dispose.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using DynamicData;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Win32.DeviceManagement.DeviceClasses;
using MelraLin.Win32.SystemEnvironment;
using TelnoRen.Model.Interfaces;
using TelnoRen.Services.Logging;
using static System.Runtime.CompilerServices.FormattableStringFactory;

namespace MelraLin.Collect.SensorPlate {
    public class SensorPlateChangeDetector : IDisposable {
        private const string WindowsDevicesErrorMessage = "SensorPlateChangeDetector.ctor(): Error when listening on the WindowsDevices property";
        private readonly CompositeDisposable _disposables;
        private readonly TimeSpan _defaultMaxWaitTimeInMsForChanges = TimeSpan.FromSeconds(30);
        private readonly TimeSpan _maxWaitTimeForChanges;
        /// <summary>
        /// Starts at false, and as a BehaviorSubject it replays the latest value to each new
        /// subscriber.
        /// </summary>
        private readonly BehaviorSubject<bool> _sensorPlateChangeInProgress;

        public SensorPlateChangeDetector(
            IForcePlateDevicesModel forcePlateDevicesModel,
            Win32.SystemEnvironment.IWindowsDeviceModel windowsDeviceModel) {

            if (forcePlateDevicesModel == null) {
                throw new ArgumentNullException(nameof(forcePlateDevicesModel));
            }

            _maxWaitTimeForChanges = _defaultMaxWaitTimeInMsForChanges;
            _disposables = new CompositeDisposable();
            _sensorPlateChangeInProgress = new BehaviorSubject<bool>(false);

            // After an ArgumentException or IndexOutOfRangeException is logged, the stream ends
            // empty, so no later USB changes reach ProcessWindowsDeviceChanges. Other exceptions
            // pass through to Subscribe.
            _disposables.Add(windowsDeviceModel.CreateDeviceChangeSet(DeviceInterfaceClasses.UsbDevice, FilterDevice)
               .Catch((ArgumentException a) => {
                    Log.Collect.Error(a, WindowsDevicesErrorMessage);
                    return Observable.Empty<IChangeSet<DeviceInfo>>();
               }).Catch((IndexOutOfRangeException a) => {
                   Log.Collect.Error(a, WindowsDevicesErrorMessage);
                   return Observable.Empty<IChangeSet<DeviceInfo>>();
               }).Subscribe(ProcessWindowsDeviceChanges));

            _disposables.Add(forcePlateDevicesModel.Devices
               .Connect()
               .Subscribe(ProcessForcePlateConnectivityChange));
        }

        public IObservable<bool> SensorPlateChangeInProgress => _sensorPlateChangeInProgress;

        public void Dispose() {
            _disposables.Dispose();
            _sensorPlateChangeInProgress.Dispose();
        }

        /// <summary>
        /// The comparison ignores case, so "usb serial converter" also matches.
        /// </summary>
        private static bool FilterDevice(DeviceInfo deviceInfo) =>
            deviceInfo.FriendlyNameOrDescription.Equals("USB Serial Converter", StringComparison.OrdinalIgnoreCase);

        private void ProcessForcePlateConnectivityChange(IChangeSet<IForcePlateDevice> deviceChanges) {
            Log.Collect.Debug(Create("SensorPlateChangeDetector.ProcessForcePlateConnectivityChange: Processing force plate change. {0}", deviceChanges));

            // Every change set clears the flag, whether it reports an add, a remove or any other
            // reason.
            _sensorPlateChangeInProgress.OnNext(false);
        }

        private void ProcessWindowsDeviceChanges(IChangeSet<DeviceInfo> deviceChanges) {
            foreach (var deviceChange in deviceChanges) {
                Log.Collect.Debug(Create("SensorPlateChangeDetector.ProcessWindowsDeviceChanges: {0}", deviceChange));
                // Only Add reasons raise the flag. A removal alone leaves the value unchanged.
                if (deviceChange.Reason == ListChangeReason.Add) {
                    // Each add starts its own timer. Two adds 10 seconds apart therefore push
                    // false at 30 and 40 seconds, unless a force plate change clears the flag
                    // sooner.
                    _disposables.Add(Observable.Timer(_maxWaitTimeForChanges)
                       .Subscribe(t => {
                            Log.Collect.Debug("SenorPlateChangeDetector.ProcessWindowsDeviceChanges(): Triggering timeout subscription");
                            _sensorPlateChangeInProgress.OnNext(false);
                        }));

                    _sensorPlateChangeInProgress.OnNext(true);
                }
            }
        }
    }
}
