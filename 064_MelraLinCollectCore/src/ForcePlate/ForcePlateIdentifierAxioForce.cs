/*
 * Reads AxioForce model information from a force plate identifier string. GetDeviceModel only
 * accepts AxioForce identifiers and passes their string to ParseDeviceModel; any other type gives
 * null and so Unknown. Both parsers read the text before the first dot as a hexadecimal type id.
 */
using System.Globalization;
using TelnoRen.Collect.HardwareVersions;

namespace MelraLin.Collect.Core.ForcePlate;

public static class ForcePlateIdentifierAxioForce
{
    public static string? GetDeviceId(ForcePlateIdentifier identifier)
    {
        if (identifier.Type != ForcePlateDeviceType.AxioForce)
        {
            return null;
        }

        return identifier.Identifier;
    }

    public static AxioForceDeviceModel GetDeviceModel(ForcePlateIdentifier identifier)
    {
        return ParseDeviceModel(GetDeviceId(identifier));
    }

    public static AxioForceDeviceModel ParseDeviceModel(string? deviceId)
    {
        if (string.IsNullOrEmpty(deviceId))
        {
            return AxioForceDeviceModel.Unknown;
        }

        int dotIndex = deviceId.IndexOf('.');
        // No dot (-1), or a dot at position 0 or 1, rejects the string; prefixes longer than two
        // characters still pass.
        if (dotIndex < 2) // must have at least 2 chars before the dot (the 2-digit hex)
        {
            return AxioForceDeviceModel.Unknown;
        }

        // Extract the 2-digit hex and parse to integer
        string hexString = deviceId[..dotIndex];
        if (!int.TryParse(hexString, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out int typeId))
        {
            return AxioForceDeviceModel.Unknown;
        }

        // Example: "11.ABC" gives prefix "11", parsed as hex 17, so LaunchPadV12; "0A.x" parses to
        // 10, which has no entry and gives Unknown.
        return typeId switch
        {
            6 => AxioForceDeviceModel.LaunchPadLite,
            7 => AxioForceDeviceModel.LaunchPad,
            8 => AxioForceDeviceModel.LaunchPadXL,
            16 => AxioForceDeviceModel.LaunchPadLiteV12,
            17 => AxioForceDeviceModel.LaunchPadV12,
            18 => AxioForceDeviceModel.LaunchPadXLV12,
            _ => AxioForceDeviceModel.Unknown
        };
    }

    /// <summary>
    /// Uses the same parsing as ParseDeviceModel but returns the raw number, with null wherever
    /// that method returns Unknown before reaching its switch.
    /// </summary>
    public static int? ParseDeviceTypeId(string? deviceId)
    {
        if (string.IsNullOrEmpty(deviceId))
        {
            return null;
        }

        int dotIndex = deviceId.IndexOf('.');
        if (dotIndex < 2) // must have at least 2 chars before the dot (the 2-digit hex)
        {
            return null;
        }

        string hexString = deviceId[..dotIndex];
        
        if (!int.TryParse(hexString, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out int typeId))
        {
            return null;
        }

        return typeId;
    }
}
