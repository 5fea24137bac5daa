/*
 * Tracks whether a sensor plate swap appears to be underway and exposes it as a boolean stream.
 * Windows USB device changes are filtered to devices named "USB Serial Converter". Each added one
 * raises the flag and arms a timer that lowers it after the wait time. Any change in the list of
 * available force plates lowers the flag at once. So the flag stays true from a matching USB
 * arrival until the plates change or the timeout passes.
 */
using System.Reactive.Linq;
using System.Reactive.Subjects;
using DynamicData;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.MotionCatalyst.DomainModel.Collect;
using MelraLin.Win32.DeviceManagement;
using MelraLin.Win32.SystemEnvironment;
using MotionCatalyst.Logging;
using TelnoRen.Model.Interfaces.Hardware;
using TelnoRen.Utilities;
using static TelnoRen.Utilities.ObservableExtensions;

namespace TelnoRen.Model.Hardware;

public sealed class SensorPlateChangeDetectorModel : ISensorPlateChangeDetectorModel, IDisposable {
    private readonly DisposableGroup _disposables;
    private readonly TimeSpan _maxWaitTimeForChanges;
    /// <summary>
    /// Starts false and, being a BehaviorSubject, replays the latest value to each new subscriber.
    /// </summary>
    private readonly BehaviorSubject<bool> _sensorPlateChangeInProgress;
    private const string WindowsDevicesErrorMessage =
        "SensorPlateChangeDetector.ctor(): Error when listening on the WindowsDevices property";
    private readonly TimeSpan
        _defaultMaxWaitTimeInMsForChanges =
            TimeSpan.FromSeconds(
                30); // On a Surface pro 4, using brand new sensor plate takes ~4 seconds for all devices to be available

    public SensorPlateChangeDetectorModel(IForceDeviceConnectivityModel modelConnectivity,
        IWindowsDeviceModel windowsDeviceModel) {
        ArgumentNullException.ThrowIfNull(modelConnectivity);
        _maxWaitTimeForChanges = _defaultMaxWaitTimeInMsForChanges;
        _disposables = new DisposableGroup();
        _sensorPlateChangeInProgress = new BehaviorSubject<bool>(false);
        _disposables.Add(windowsDeviceModel
            .CreateDeviceChangeSet(MelraLin.Win32.DeviceManagement.DeviceClasses.DeviceInterfaceClasses.UsbDevice, FilterDevice)
            .SubCatchLog(
                ProcessWindowsDeviceChanges));

        // Every emitted change set clears the flag, whatever it adds or removes.
        _disposables.Add(modelConnectivity.AvailableDevices.Connect()
            .Subscribe(
                ProcessForcePlateConnectivityChange));
    }

    public IObservable<bool> SensorPlateChangeInProgress => _sensorPlateChangeInProgress;

    public void Dispose() {
        _disposables.Dispose();
        _sensorPlateChangeInProgress.Dispose();
    }
    /// <summary>
    /// The whole name must match, ignoring case: "usb serial converter" passes, "USB Serial
    /// Converter A" does not.
    /// </summary>
    private static bool FilterDevice(DeviceInfo deviceInfo) {
        const string usbSerialConverterIdentifier = "USB Serial Converter";

        return deviceInfo.FriendlyNameOrDescription.Equals(usbSerialConverterIdentifier,
            StringComparison.OrdinalIgnoreCase);
    }

    private void ProcessForcePlateConnectivityChange(IChangeSet<ForcePlateIdentifier> deviceChanges) {
        Log.Collect.Debug($"Processing force plate change. {deviceChanges.ToString()}");
        _sensorPlateChangeInProgress.OnNext(false);
    }

    private void ProcessWindowsDeviceChanges(IChangeSet<DeviceInfo> deviceChanges) {
        foreach (var change in deviceChanges) {
            Log.Collect.Debug($"{change.ToString()}");
            // Only additions raise the flag; removals and other reasons are only logged. Each
            // addition arms its own timer. With matches added at 0 s and 5 s, the flag goes true
            // at 0 s, the first timer lowers it at 30 s, and it is set false again at 35 s.
            if (change.Reason == ListChangeReason.Add) {
                _disposables.Add(Observable.Timer(_maxWaitTimeForChanges)
                    .Subscribe(
                        _ => {
                            Log.Collect.Debug("Triggering timeout subscription");
                            _sensorPlateChangeInProgress.OnNext(false);
                        }));
                // The timer is armed before the flag is raised and is kept in the group, so
                // Dispose releases it if it is still pending.
                _sensorPlateChangeInProgress.OnNext(true);
            }
        }
    }
}
