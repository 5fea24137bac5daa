/*
 * Keeps an observable list of connected BodiTrak pads. Windows devices are filtered by a
 * case-insensitive substring match on their friendly name. Every change in that filtered set
 * triggers a full SDK enumeration on the default scheduler. Enumeration opens each listed device
 * briefly, without calibration, to read its serial number and geometry. The result replaces the
 * whole list in one edit. An SDK initialization scope is held for the service's lifetime and is
 * disposed after the device list.
 */
using DynamicData;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.Collect.Windows;
using MelraLin.Utils.Rx;
using MelraLin.Win32.SystemEnvironment;
using MotionCatalyst.Logging;
using System.Reactive.Linq;
using System.Text;
using TelnoRen.Collect.HardwareVersions;

namespace MelraLin.Collect.T7;

public sealed class HardwareSystemConnectivityServiceBodiTrak
    : HardwareSystemConnectivityServiceWindowsDevice<PressurePadDeviceType, PressurePadIdentifier, PressurePadAddress>,
        IPressurePadConnectivityService
{
    private const string PartOfUsbDeviceName = "BodiTrak Sensor Array";

    private bool _isDisposed;

    /// <summary>
    /// Created with the service, before the constructor body runs, and disposed in Dispose after
    /// Devices.
    /// </summary>
    private readonly SdkInitializeScope _sdkInitializeScope = new();

    public HardwareSystemConnectivityServiceBodiTrak(IWindowsDeviceModel windowsDeviceModel, ISchedulers schedulerProvider)
        : base(windowsDeviceModel, PressurePadDeviceType.T7)
    {
        Devices = ObservableChangeSet.Create<PressurePadIdentifier>(o =>
        {
            // The notification payload is ignored. Any change in the Windows device set triggers a
            // fresh SDK enumeration, and the SDK result alone decides the list contents.
            return WindowsDevices.Connect()
                .ObserveOn(schedulerProvider.Default)
                .Subscribe(_ =>
                {
                    var pressurePadIdentifiers = EnumerateSDKDevices();

                    // Clear and AddRange are batched in one edit, so subscribers get a single
                    // change set. Pads that are no longer present disappear in the same update.
                    o.Edit(p =>
                    {
                        p.Clear();
                        p.AddRange(pressurePadIdentifiers);
                    });
                });
        }).AsObservableList();
    }

    /// <summary>
    /// Each Connection is disposed at the end of its loop iteration, while the list is disposed
    /// only when the method returns. Every FSAT7ID pointer is therefore used while its list is
    /// still alive.
    /// </summary>
    private static unsafe PressurePadIdentifier[] EnumerateSDKDevices()
    {
        using var fsaList = new FSA.FSAT7List();
        var pressurePadIdentifiers = new PressurePadIdentifier[fsaList.Devices.Length];

        for (var i = 0; i < fsaList.Devices.Length; i++)
        {
            using var t7 = new FSA.Connection(fsaList.Devices[i], false);

            // A single device that cannot be opened makes the whole enumeration return empty,
            // dropping identifiers already read in earlier iterations.
            if (t7.IsInvalid)
            {
                Log.Collect.Warn("SDK Device enumeration failed, device might be in use by another application or service");
                return [];
            }

            // ToIdentifier can return null; such entries are removed before the array is returned.
            var identifier = ToIdentifier(t7);
            pressurePadIdentifiers[i] = identifier;
        }

        // For example, three devices where the second fails to give a serial number produce [a,
        // null, c], which becomes [a, c].
        return Array.FindAll(pressurePadIdentifiers, id => id is not null);
    }

    #region IDevicesHardwareSystemConnectivityService<PressurePadIdentifier,IBodiTrak>

    public override IObservableList<PressurePadIdentifier>? Devices { get; }

    #endregion

    /// <summary>
    /// This always returns a new address built from the identifier string and the device type, and
    /// never returns null.
    /// </summary>
    public override PressurePadAddress? TryGetAddress(PressurePadIdentifier identifier) 
        => new(identifier.Identifier, Type);

    public override void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        try
        {
            Devices!.Dispose();
            _sdkInitializeScope.Dispose();
        }
        finally
        {
            base.Dispose();
            _isDisposed = true;
        }
    }

    /// <summary>
    /// Matching ignores case, so a friendly name such as "boditrak sensor array 2" passes the
    /// filter.
    /// </summary>
    protected override bool FilterDevice(DeviceInfo device) 
    {
        return device.FriendlyNameOrDescription.Contains(PartOfUsbDeviceName, StringComparison.InvariantCultureIgnoreCase);
    }

    internal static unsafe PressurePadIdentifier? ToIdentifier(FSA.Connection v)
    {
        var serialNumber = new StringBuilder(1024);

        if (v.IsInvalid)
        {
            Log.Collect.Warn($"Connection is invalid or in use");
            return null;
        }

        var result = FSA.fsat7GetSerialNumber(v, serialNumber);

        // Zero is the SDK's false value, FSA.Ansi.FSAFALSE. Any nonzero result is treated as
        // success.
        if (result == 0)
        {
            Log.Collect.Warn($"Failed to read serial number with error code {result}");
            return null;
        }

        // Geometry is read only after the serial number was read successfully. It is passed
        // through unchanged to build the identifier.
        var width = FSA.fsat7GetWidth(v);
        var height = FSA.fsat7GetHeight(v);
        var columnCount = FSA.fsat7GetColumnCount(v);
        var rowCount = FSA.fsat7GetRowCount(v);

        return PressurePadIdentifierBodiTrak.ToIdentifier(serialNumber.ToString(), rowCount, columnCount, width, height);
    }
}
