using System.Globalization;
using MelraLin.MotionCatalyst.DomainModel.Types;
using TelnoRen.Collect.HardwareVersions;

namespace MelraLin.Collect.Core.PressurePad;

/// <summary>
/// Builds and reads the identifier of a BodiTrak mat. The identifier text carries the serial
/// number, the sensor grid and the mat's size in whole millimetres:
/// "serial_RowsxColumns_WidthxHeight". It is read from the end, so a serial may itself hold '_'.
/// </summary>
public static class PressurePadIdentifierBodiTrak
{
    private const char PartSeparator = '_';
    private const char SizeSeparator = 'x';

    /// <summary>
    /// Creates the identifier of a BodiTrak mat; width and height are its physical size in
    /// millimetres.
    /// </summary>
    public static PressurePadIdentifier ToIdentifier(string serialNumber, int rows, int columns, int width, int height)
    {
        var identifier = string.Create(CultureInfo.InvariantCulture,
            $"{serialNumber}{PartSeparator}{rows}{SizeSeparator}{columns}{PartSeparator}{width}{SizeSeparator}{height}");
        return new PressurePadIdentifier(identifier, PressurePadDeviceType.T7);
    }

    /// <summary>
    /// Reads back what ToIdentifier wrote. Returns false, with all outputs at their defaults, for
    /// an identifier of another device type or one not in the BodiTrak form.
    /// </summary>
    public static bool FromIdentifier(PressurePadIdentifier identifier, out string serialNumber, out int columns, out int rows, out int height, out int width)
    {
        serialNumber = null;
        columns = 0;
        rows = 0;
        height = 0;
        width = 0;

        if (identifier == null || identifier.Type != PressurePadDeviceType.T7 || string.IsNullOrEmpty(identifier.Identifier))
            return false;

        var text = identifier.Identifier;
        var sizeStart = text.LastIndexOf(PartSeparator);
        if (sizeStart <= 0)
            return false;
        var gridStart = text.LastIndexOf(PartSeparator, sizeStart - 1);
        if (gridStart < 0)
            return false;

        if (!TryParsePair(text.Substring(gridStart + 1, sizeStart - gridStart - 1), out var parsedRows, out var parsedColumns) ||
            !TryParsePair(text.Substring(sizeStart + 1), out var parsedWidth, out var parsedHeight))
            return false;

        serialNumber = text.Substring(0, gridStart);
        rows = parsedRows;
        columns = parsedColumns;
        width = parsedWidth;
        height = parsedHeight;
        return true;
    }

    /// <summary>
    /// The mat's physical size (X = width, Y = height), or null if the identifier is not a
    /// BodiTrak one.
    /// </summary>
    public static Length2d? TryGetSize(PressurePadIdentifier identifier)
    {
        if (!FromIdentifier(identifier, out _, out _, out _, out var height, out var width))
            return null;
        return Length2d.FromMillimeters(width, height);
    }

    private static bool TryParsePair(string text, out int first, out int second)
    {
        first = 0;
        second = 0;
        var split = text.Split(SizeSeparator);
        return split.Length == 2 &&
               int.TryParse(split[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out first) &&
               int.TryParse(split[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out second);
    }
}
