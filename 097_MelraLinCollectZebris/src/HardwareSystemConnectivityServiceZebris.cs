/*
 * Presents the Windows devices tracked by the base connectivity service as a live list of
 * pressure-pad identifiers of the Zebris type. The constructor subscribes to the base class's
 * WindowsDevices change set and moves its notifications onto the default scheduler. It then maps
 * each DeviceInfo to an identifier built from that device's instance id. FilterDevice gives the
 * base class a case-insensitive name test. TryGetAddress turns an identifier straight into an
 * address without consulting the list.
 */
using DynamicData;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.Collect.Windows;
using MelraLin.Utils.Rx;
using MelraLin.Win32.SystemEnvironment;
using System;
using System.Linq;
using System.Reactive.Linq;
using TelnoRen.Collect.HardwareVersions;

namespace MelraLin.Collect.Zebris;

public sealed class HardwareSystemConnectivityServiceZebris :

    // Core
    HardwareSystemConnectivityServiceWindowsDevice<
        PressurePadDeviceType,
        PressurePadIdentifier,
        PressurePadAddress>,

    // Local
    IPressurePadConnectivityService
{
    private bool _isDisposed;

    #region Constructors

    public HardwareSystemConnectivityServiceZebris(
        IWindowsDeviceModel windowsDeviceModel,
        ISchedulers schedulerProvider)

        : base(
            windowsDeviceModel,
            PressurePadDeviceType.Zebris)
    {
        // Wrap the windows connection service to provide the
        //  rest of the connection pipeline.
        Devices = WindowsDevices
            .Connect()
            .ObserveOn(schedulerProvider.Default)
            .Transform(ToIdentifier)
            .AsObservableList();
    }

    #endregion Constructors

    #region Methods

    /// <summary>
    /// Matches when the friendly name or description contains either partial name, ignoring case;
    /// for example a name such as "USB ZEBRIS PDM sensor" matches "zebris PDM".
    /// </summary>
    protected override bool FilterDevice(DeviceInfo device)
    {
        var deviceName = device.FriendlyNameOrDescription;
        return _partialUsbDeviceNames.Any(
            partialName => deviceName.Contains(
                partialName,
                StringComparison.InvariantCultureIgnoreCase));
    }

    private PressurePadIdentifier ToIdentifier(DeviceInfo deviceInfo)
    {
        return new PressurePadIdentifier(
            deviceInfo.DeviceInstanceId,
            Type);
    }

    #endregion Methods

    #region Properties

    public override IObservableList<PressurePadIdentifier> Devices { get; }

    #endregion Properties

    /// <summary>
    /// Never returns null, because the address reuses the identifier string and this service's
    /// Type, so any identifier, listed or not, yields an address.
    /// </summary>
    public override PressurePadAddress? TryGetAddress(
        PressurePadIdentifier identifier)
    {
        return new PressurePadAddress(
            identifier.Identifier,
            Type);
    }

    public override void Dispose()
    {
        // Repeated calls return here, so the base is disposed only once.
        if (_isDisposed)
        {
            return;
        }

        try
        {
        }
        finally
        {
            // Dispose the base last.
            base.Dispose();

            _isDisposed = true;
        }
    }

    private static readonly string[] _partialUsbDeviceNames = ["zebris FDM", "zebris PDM"];
}
