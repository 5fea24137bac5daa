/*
 * Converts between BrisaVo pressure-pad identifiers and their numeric parts. A single-pad id is
 * split on '#' or '-' and parsed leniently into serial, firmware and product id.
 * CreateCombinedIdentifier checks that several pads agree on product id and firmware and joins
 * their sorted serials with '_'. TrySplitMultiDeviceIdentifier reverses this into one identifier
 * per pad, and both build their results through IdFromDevice.
 */
using System.Globalization;
using MelraLin.Utils.Extensions;
using TelnoRen.Collect.HardwareVersions;

namespace MelraLin.Collect.Core.PressurePad.BrisaVo;

/// <summary>
/// Builds and parses BrisaVo identifiers of the form serial-firmware-productId. In a combined
/// plate id the serials are joined by '_'.
/// </summary>
public static class BrisaVoFirmwareIdentifierParser
{
    public const char MultiPlateSerialSeparator = '_';

    /// <summary>
    ///     The identifier is expected in format "serialNumber-firmwareVersion-productId", where serialNumber is an integer,
    ///     firmwareVersion is a double, and productId is an integer.
    /// </summary>
    public static (int Serial, double Firmware, int ProductId) ParseSerialAndFirmwareFromId(
        PressurePadIdentifier identifier)
    {
        if (identifier.Type != PressurePadDeviceType.BrisaVo)
        {
            throw new ArgumentException("Identifier is not of type BrisaVo", nameof(identifier));
        }

        ParseIdentifierParts(identifier.Identifier.Split(['#', '-']), out var serial, out var firmware, out var productId);
        return (serial, firmware, productId);
    }

    private static void ParseIdentifierParts(string id, out int serial, out double firmware, out int productId)
    {
        ParseIdentifierParts(id.Split(['#', '-']), out serial, out firmware, out productId);
    }
    
    private static void ParseIdentifierParts(string[] split, out int serial, out double firmware, out int productId)
    {
        // Each output starts at -1, but a TryParse that fails writes 0, so -1 survives only for
        // parts missing from the split: "12" gives firmware -1, while "12-abc" gives firmware 0.
        firmware = -1;
        serial = -1;
        productId = -1;
        try
        {
            int.TryParse(split[0], out serial);
            if (split.Length > 1)
            {
                // if split[1] ends in '.', trim the '.'
                double.TryParse(split[1].Trim('.'), NumberStyles.Any, CultureInfo.InvariantCulture, out firmware);
            }
            if (split.Length > 2)
            {
                int.TryParse(split[2].Trim('.'), NumberStyles.Any, CultureInfo.InvariantCulture, out productId);
            }
        }
        catch
        {
        }
    }

    public static bool TrySplitMultiDeviceIdentifier(
        PressurePadIdentifier identifier,
        out IEnumerable<PressurePadIdentifier> pressurePadIdentifiers)
    {
        ArgumentNullException.ThrowIfNull(identifier);
        // For example, "101_205-1.20-7" splits into "101" and "205-1.20-7". Every part except the
        // last must be a bare serial, and the last part carries the final serial plus the firmware
        // and product id that all pads share.
        var parts = identifier.Identifier.Split(MultiPlateSerialSeparator);
        // With no '_' the id belongs to a single pad, so there is nothing to split.
        if (parts.Length < 2)
        {
            pressurePadIdentifiers = [];
            return false;
        }

        var deviceSerials = new int[parts.Length - 1];
        for (int i = 0; i < deviceSerials.Length; i++)
        {
            if (!int.TryParse(parts[i], NumberStyles.Integer, CultureInfo.InvariantCulture, out deviceSerials[i]))
            {
                pressurePadIdentifiers = [];
                return false;
            }
        }

        ParseIdentifierParts(parts.Last(), out var serial, out double firmware, out var productId);

        // Leading serials keep their text order and the last pad comes last; the int overload
        // reformats firmware, so "1.2" comes back as "1.20".
        pressurePadIdentifiers =
        [
            .. deviceSerials.Select(v => IdFromDevice(v, firmware, productId)),
            IdFromDevice(serial, firmware, productId)
        ];
        return true;
    }

    /// <summary>
    /// All the pads must be BrisaVo and must share the same product id and firmware. The serials
    /// are sorted, so the input order does not change the result.
    /// </summary>
    public static PressurePadIdentifier CreateCombinedIdentifier(params PressurePadIdentifier[] ppIds)
    {
        // A call with no pads passes all three checks and then fails at First() with
        // InvalidOperationException.
        if (ppIds.Any(v => v.Type != PressurePadDeviceType.BrisaVo))
        {
            throw new ArgumentException("The list of pressure pads must all be of type BrisaVo", nameof(ppIds));
        }
        if (ppIds.Select(v => ParseSerialAndFirmwareFromId(v).ProductId).Distinct().Count() > 1)
        {
            throw new ArgumentException("The list of pressure pads must all have same product id", nameof(ppIds));
        }

        // Firmware is compared as a parsed double, so "1.2" and "1.20" count as equal.
        if(ppIds.Select(v => ParseSerialAndFirmwareFromId(v).Firmware).Distinct().Count() > 1)
        {
            throw new ArgumentException("The list of pressure pads must all have same firmware", nameof(ppIds));
        }

        // Serials sort numerically, so pads 205 and 101 in either order give "101_205", and 9
        // sorts before 10.
        var deviceSerials = ppIds.Select(v => ParseSerialAndFirmwareFromId(v).Serial).OrderBy(v => v);
        string serialNumber = string.Join(MultiPlateSerialSeparator.ToString(), deviceSerials);
        var firmwareVersion = ParseSerialAndFirmwareFromId(ppIds.First()).Firmware;
        var productId = ParseSerialAndFirmwareFromId(ppIds.First()).ProductId;
        // Formatting with "F" under the invariant culture gives two decimals and a dot, which
        // matches the int overload of IdFromDevice.
        return IdFromDevice(serialNumber, firmwareVersion.ToString("F", CultureInfo.InvariantCulture), productId);
    }

    public static PressurePadIdentifier IdFromDevice(
        int serialNumber,
        double firmwareVersion,
        int productId)
    {
        return new PressurePadIdentifier(
            FormattableString.Invariant($"{serialNumber}-{firmwareVersion:F}-{productId}"),
            PressurePadDeviceType.BrisaVo);
    }

    /// <summary>
    /// Inserts the texts as given, so a '_'-joined serial list can fill the serial slot.
    /// </summary>
    public static PressurePadIdentifier IdFromDevice(
        string serialNumber,
        string firmwareVersion,
        int productId)
    {
        return new PressurePadIdentifier(
            $"{serialNumber}-{firmwareVersion}-{productId}",
            PressurePadDeviceType.BrisaVo);
    }
}
