using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using DynamicData;
using MelraLin.Collect.AxioForce.Wrappers;
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Utils.DynamicData;
using MelraLin.Utils.Rx;
using MelraLin.Win32.DeviceManagement.DeviceClasses;
using MelraLin.Win32.SystemEnvironment;
using DeviceInfo = MelraLin.Win32.SystemEnvironment.DeviceInfo;
using Log = MotionCatalyst.Logging.Log;
using TelnoRen.Collect.HardwareVersions;

namespace MelraLin.Collect.AxioForce;

/// <summary>
/// Connectivity service for AxioForce Launchpad devices.
/// </summary>
public sealed class HardwareSystemConnectivityServiceAxioForce : IForcePlateConnectivityService, IDisposable
{
    /// <summary>
    /// Driver services that bind the programming interface directly instead of exposing a COM port. The
    /// AxioForce SDK does not detect a Launchpad under any of them, so its presence flags a setup problem
    /// rather than an SDK fault.
    /// </summary>
    private static readonly HashSet<string> PortlessDriverServices =
        new(
            [
                "libusb0",
                "libusbK",
                "WinUSB"
            ],
            StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Pause between a device re-enumerating and the SDK rebuilding its inventory. Windows confirms the
    /// arrival while the device is still settling; querying the SDK that instant returns a partial
    /// inventory with no port assigned, and nothing re-queries afterwards on its own.
    /// </summary>
    private static readonly TimeSpan SdkRefreshDelay = TimeSpan.FromMilliseconds(2500);
    /// <summary>
    /// Both IDs must appear in the device instance ID for FilterDevice to accept a device; the
    /// match ignores case, so "vid_0483" also passes.
    /// </summary>
    private const string AxioForceVid = "VID_0483";
    private const string AxioForcePid = "PID_5710";
    private const string SerialDriverService = "usbser";
    private readonly IDisposable? _driverSubscription;

    private readonly IDisposable? _usbSubscription;
    private readonly DynamicData.IObservableList<ForcePlateIdentifier> _devices;
    private readonly ReplaySubject<AxioForceUserWarning> _driverWarnings = new();
    /// <summary>
    /// Holds the instance IDs already warned about, so each Launchpad raises a mismatch warning
    /// once per connection. ForgetDevice clears an entry on unplug, so a replug on the wrong driver
    /// warns again.
    /// </summary>
    private readonly HashSet<string> _mismatchedDevices = new(StringComparer.OrdinalIgnoreCase);
    private readonly Lock _driverGate = new();
    private bool _isDisposed;

    /// <summary>
    /// User-facing setup problems found while enumerating ports, such as a Launchpad bound to the wrong
    /// driver. Replays the latest warning to late subscribers so a problem reported before the service
    /// could be reached is not lost.
    /// </summary>
    public IObservable<AxioForceUserWarning> DriverWarnings => _driverWarnings;

    /// <summary>
    /// Whether any Launchpad is currently bound to the wrong driver. The reported device list never
    /// inspects drivers itself, so a consumer reaching out to the wrapper directly can ask instead.
    /// </summary>
    public bool HasDriverMismatch
    {
        get
        {
            // The driver check runs on the Default scheduler and can be adding to the set while
            // this getter reads it, so the set is only touched under _driverGate.
            using var scope = _driverGate.EnterScope();
            return _mismatchedDevices.Count > 0;
        }
    }

    public HardwareSystemConnectivityServiceAxioForce(
        ISchedulers schedulers,
        AxioForceNativeWrapper nativeWrapper,
        IWindowsDeviceModel? windowsDeviceModel = null,
        IDeviceDriverInspector? driverInspector = null
    )
    {
        // The driver check needs both collaborators. With either one missing, no warnings are ever
        // raised and HasDriverMismatch stays false.
        if (windowsDeviceModel is not null && driverInspector is not null)
            _driverSubscription = windowsDeviceModel.CreateDeviceChangeSet(
                    DeviceInterfaceClasses.UsbDevice,
                    FilterDevice
                )
                .ObserveOn(schedulers.Default)
                .OnItemAdded(device => CheckDriver(device, driverInspector))
                .OnItemRemoved(ForgetDevice)
                .Subscribe(
                    _ =>
                    {
                    },
                    ex => Log.Collect.Error(
                        ex,
                        "AxioForce USB driver check subscription failed."
                    )
                );

        // Without a wrapper the service reports an empty list and skips the USB refresh
        // subscription too, since there is nothing for it to refresh.
        if (nativeWrapper is null)
        {
            _devices = new EmptyObservableList<ForcePlateIdentifier>();
            return;
        }

        _devices = nativeWrapper.Devices
            .Connect()
            .ObserveOn(schedulers.Default)
            .OnItemRemoved(
                device =>
                {
                    Log.Collect.Info(
                        $"AxioForce device removed: Port={device.Port}, Id={device.Id}, Type={device.Type}"
                    );
                }
            )
            .OnItemAdded(
                device =>
                {
                    Log.Collect.Info(
                        $"AxioForce device added: Port={device.Port}, Id={device.Id}, Type={device.Type}, Sensors={device.SensorCount}"
                    );
                    // This conversion is only for the trace line. The identifiers that are
                    // actually published come from TransformMany further down.
                    var identifiers = AxioForceIdentifierFactory.ToIdentifiers(device);
                    Log.Collect.Trace(
                        $"AxioForce device {device.Id} creates {identifiers.Count} identifier(s): {string.Join(", ", identifiers)}"
                    );
                }
            )
            .Catch((Exception ex) =>
            {
                Log.Collect.Error(ex, "Error listening for AxioForce device events.");
                // Errors from the SDK stream end in an empty change set, so the list keeps
                // whatever it already has and stops updating instead of faulting subscribers.
                return Observable.Return(ChangeSet<Wrappers.DeviceInfo>.Empty);
            })
            // Defence in depth: only port-bound devices are complete enough to open.
            .Filter(device => !string.IsNullOrWhiteSpace(device.Port))
            .TransformMany(device => AxioForceIdentifierFactory.ToIdentifiers(device))
            .Catch((ArgumentException ex) =>
            {
                // Only an ArgumentException thrown by the identifier factory is handled here. Any
                // other exception still reaches the list.
                Log.Collect.Error(ex, "Error converting AxioForce device to ForcePlateIdentifier.");
                return Observable.Return(ChangeSet<ForcePlateIdentifier>.Empty);
            })
            .AsObservableList();

        // Without a Windows device model nothing triggers RefreshDevices, so the list only changes
        // when the wrapper enumerates by itself.
        if (windowsDeviceModel is null)
            return;

        // Windows sees the Launchpad the moment it is plugged in, but the SDK only enumerates once its
        // drivers exist. Mode changes in particular are invisible to us, because the hardware only
        // swaps drivers on a fresh connection. Rebuild after each event so the SDK's view keeps up.
        _usbSubscription = windowsDeviceModel.CreateDeviceChangeSet(
                DeviceInterfaceClasses.UsbDevice,
                FilterDevice
            )
            .ObserveOn(schedulers.Default)
            .OnItemRemoved(device => Log.Collect.Info(
                    $"AxioForce USB device removed: {device.DeviceInstanceId}"
                )
            )
            .OnItemAdded(device => Log.Collect.Info(
                    $"AxioForce USB device added: {device.DeviceInstanceId}"
                )
            )
            // A single physical event emits several changes, and each one used to rebuild the SDK.
            // Windows also confirms a connection while the device is still settling, and querying
            // DevicesAvailable that instant returns a partial inventory with no port assigned - which
            // nothing re-queries afterwards, so the Launchpad stays unusable until the app is
            // restarted.
            .Throttle(SdkRefreshDelay, schedulers.Default)
            .Subscribe(
                _ =>
                {
                    // This runs on a scheduler thread. If an exception escaped here, the
                    // subscription would end and later plug events would never refresh the SDK.
                    try
                    {
                        nativeWrapper.RefreshDevices();
                    }
                    catch (Exception ex)
                    {
                        Log.Collect.Warn(
                            ex,
                            "AxioForce device refresh after USB event failed."
                        );
                    }
                },
                ex => Log.Collect.Error(
                    ex,
                    "AxioForce USB event subscription failed."
                )
            );
    }

    public DynamicData.IObservableList<ForcePlateIdentifier> Devices => _devices;

    /// <summary>
    /// Returns null for any identifier that is not in the current list. This includes a plate whose
    /// unit was unplugged after the identifier was handed out.
    /// </summary>
    public ForcePlateAddress? TryGetAddress(ForcePlateIdentifier identifier)
    {
        // Check if the identifier belongs to this service
        if (!Devices.Items.Contains(identifier))
            return null;

        // AxioForce doesn't need an address - return a placeholder
        // The native wrapper already knows how to connect to these devices
        return new ForcePlateAddress(string.Empty, DeviceType);
    }

    public ForcePlateDeviceType DeviceType => ForcePlateDeviceType.AxioForce;

    public ForcePlateDeviceType[] Types => [DeviceType];

    /// <summary>
    /// Reports a Launchpad that is held under a driver without a COM port, so the SDK cannot see it.
    /// Only the user can fix this.
    /// </summary>
    private void CheckDriver(DeviceInfo device, IDeviceDriverInspector inspector)
    {
        try
        {
            var driver = inspector.GetDriverServiceName(device.DeviceInstanceId);
            if (string.IsNullOrWhiteSpace(driver))
                return;

            // Any named driver outside the portless set, including usbser, counts as acceptable
            // and is only logged. An empty driver name is skipped without a warning.
            if (!PortlessDriverServices.Contains(driver))
            {
                Log.Collect.Debug(
                    $"AxioForce Launchpad {device.DeviceInstanceId} uses driver '{driver}'"
                );
                return;
            }

            using (var scope = _driverGate.EnterScope())
            {
                // The flag and the set are checked together under the lock. Add returning false
                // means this device was already reported, which stops duplicate change-set events
                // from warning twice.
                if (_isDisposed || !_mismatchedDevices.Add(device.DeviceInstanceId))
                    return;
            }

            Log.Collect.Warn(
                $"AxioForce Launchpad {device.DeviceInstanceId} uses the driver '{driver}' instead " +
                $"of the Windows serial driver '{SerialDriverService}', so it has no COM port and the SDK cannot " +
                "find it. Switch it to 'USB Serial Device' in Device Manager."
            );
            // This is published outside the lock. If Dispose runs in between, the subject is
            // already disposed and OnNext throws ObjectDisposedException, which the handler below
            // absorbs.
            _driverWarnings.OnNext(AxioForceUserWarning.LaunchpadDriverMismatch);
        }
        catch (ObjectDisposedException)
        {
            // The service was disposed while this change was still queued; there is nothing to report.
        }
        catch (Exception ex)
        {
            Log.Collect.Warn(ex, "AxioForce Launchpad driver check failed.");
        }
    }

    private void ForgetDevice(DeviceInfo device)
    {
        using var scope = _driverGate.EnterScope();
        _mismatchedDevices.Remove(device.DeviceInstanceId);
    }

    /// <summary>
    /// The comparison runs on substrings of the instance ID and does not parse it, so any device
    /// whose ID contains both fragments passes.
    /// </summary>
    private static bool FilterDevice(DeviceInfo deviceInfo) =>
        deviceInfo.DeviceInstanceId.Contains(AxioForceVid, StringComparison.OrdinalIgnoreCase) &&
        deviceInfo.DeviceInstanceId.Contains(AxioForcePid, StringComparison.OrdinalIgnoreCase);

    public void Dispose()
    {
        // Calling Dispose a second time is a no-op.
        if (_isDisposed)
            return;

        try
        {
            // Under the same lock the deferred warning checks, so a check running on another thread
            // either sees the flag or finishes before the subject is disposed.
            using (var scope = _driverGate.EnterScope())
            {
                _isDisposed = true;
            }

            // The subscriptions are disposed before the subject and the list, so no queued
            // callback runs against disposed state after this point.
            _usbSubscription?.Dispose();
            _driverSubscription?.Dispose();
            _driverWarnings.Dispose();
            _devices.Dispose();
        }
        finally
        {
            // The flag is set again here so that the service still counts as disposed if one of
            // the Dispose calls above throws.
            _isDisposed = true;
        }
    }
}
