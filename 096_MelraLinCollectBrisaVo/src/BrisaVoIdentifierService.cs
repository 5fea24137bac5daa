using MelraLin.Collect.Core.PressurePad;
using MelraLin.Collect.Core.PressurePad.BrisaVo;
using MelraLin.Utils.Extensions;
using BrisaVo.SDK.Api;
using BrisaVo.SDK.Devices;

namespace MelraLin.Collect.BrisaVo;

public sealed class BrisaVoIdentifierService : IBrisaVoIdentifierService
{
    /// <summary>
    /// Separator between the COM ports of the plates of a multi-plate system
    /// in a combined address. '|' cannot occur in a COM port name, so the
    /// address round-trips unambiguously (unlike a repeated character).
    /// </summary>
    public const char BrisaVoComPortSeparator = '|';

    /// <summary>
    /// Joins the COM ports of a multi-plate system's plates into a single
    /// address, in the order given. Null when any plate has no
    /// port — only a fully-ported combination can be addressed.
    /// </summary>
    public static PressurePadAddress? CreateCombinedAddress(
        IEnumerable<string?> comPorts
    )
    {
        // A single missing port voids the whole combination rather than producing an address with
        // a gap.
        if (comPorts.Any(v => v is null))
        {
            return null;
        }
        // Example: ports "COM3" and "COM4" give the address "COM3|COM4", in input order.
        return new PressurePadAddress(
            string.Join(BrisaVoComPortSeparator, comPorts),
            TelnoRen.Collect.HardwareVersions.PressurePadDeviceType.BrisaVo
        );
    }

    /// <summary>
    /// A null firmware version or serial code makes the location invalid. Dots are stripped first,
    /// so "1.2.3" is checked as "123".
    /// </summary>
    public static bool IsDeviceInfoValid(DeviceLocation deviceInfo)
    {
        ArgumentNullException.ThrowIfNull(deviceInfo);

        if (deviceInfo.FirmwareVersion is null)
        {
            return false;
        }

        var firmwareVersion = deviceInfo.FirmwareVersion.Replace(".", string.Empty);
        var isSerialNumberValid =
            deviceInfo.SerialNumber.Code is not null &&
            deviceInfo.SerialNumber.Code.IsAlphaNumeric();

        var isFirmwareVersionValid = firmwareVersion.IsAlphaNumeric();

        return isSerialNumberValid && isFirmwareVersionValid;
    }

    /// <summary>
    /// Checks whether the device is part of a multi-plate system.
    /// </summary>
    public static bool IsPartOfMultiPlate(
        PressurePadIdentifier v
    ) => BrisaVoFirmwareIdentifierParser.ParseSerialAndFirmwareFromId(v).ProductId switch
    {
        6 or 11 or 12 or 16 or 19 => true,
        _ => false,
    };

    /// <summary>
    /// Probes one port through the SDK. An invalid location throws instead of returning a partial
    /// identifier.
    /// </summary>
    public PressurePadIdentifier GetIdentifier(
        string? comPort
    )
    {
        var deviceLocation = SdkServiceLocator
            .DevicePortFinderFactory()
            .Create(false)
            .CheckPort(comPort);
        if (!IsDeviceInfoValid(deviceLocation))
        {
            throw new ArgumentException("BrisaVo device location is not valid", nameof(deviceLocation))
                .AddData(deviceLocation, nameof(deviceLocation));
        }
        return this.IdFromDevice(deviceLocation);
    }

    /// <summary>
    /// The serial, firmware version and product id together form the identifier. The same device
    /// therefore always maps to the same identifier.
    /// </summary>
    public PressurePadIdentifier IdFromDevice(DeviceLocation deviceLocation)
    {
        return BrisaVoFirmwareIdentifierParser.IdFromDevice(
            deviceLocation.SerialNumber.Code,
            deviceLocation.FirmwareVersion,
            deviceLocation.ProductId
        );
    }

    /// <summary>
    /// Checks whether the identifier belongs to a dual connected BP-4951,
    /// recognized by its multi-plate version 6.
    /// </summary>
    public static bool IsDualBp4951(PressurePadIdentifier v)
    {
        // Version 6 is also one of the multi-plate versions, so every dual BP-4951 also counts as
        // multi-plate.
        var frmwr = BrisaVoFirmwareIdentifierParser.ParseSerialAndFirmwareFromId(v);
        return frmwr.ProductId == 6;
    }
}
