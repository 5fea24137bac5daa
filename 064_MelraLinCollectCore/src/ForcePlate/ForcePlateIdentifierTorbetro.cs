/*
 * Builds and reads Torbetro identifier strings made of serial, model and size joined by the
 * delimiter, with size written as width x height in millimeters. TryParseFromIdentifier reverses
 * ToIdentifier, so both must agree on the delimiter and the layout.
 */
using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;
using MelraLin.MotionCatalyst.DomainModel.Types;
using TelnoRen.Collect.HardwareVersions;

namespace MelraLin.Collect.Core.ForcePlate;

public static class ForcePlateIdentifierTorbetro
{
    public const string UsbDeviceName = "USB Serial Converter";
    public static char IdentifierDelimiter = '•';

    public static ForcePlateIdentifier ToIdentifier(
       string serialNumber,
       string? modelNumber,
       Length2d dimensions)
    {
        // Example: serial "S1", a null model and 400 by 600 mm give "S1••400x600"; a null model
        // becomes an empty middle part.
        string identifierString =
            $"{serialNumber}{IdentifierDelimiter}{modelNumber ?? string.Empty}{IdentifierDelimiter}{dimensions.X.Millimeters:G}x{dimensions.Y.Millimeters:G}";

        return new ForcePlateIdentifier(identifierString, ForcePlateDeviceType.Torbetro);
    }

    public static bool TryParseFromIdentifier(
        ForcePlateIdentifier identifier,
        out string serialNumber,
        out string modelNumber,
        out Length2d dimensions)
    {
        dimensions = default;
        serialNumber = string.Empty;
        modelNumber = string.Empty;
        if (identifier.Type != ForcePlateDeviceType.Torbetro)
        {
            return false;
        }

        string[] parts = identifier.Identifier.Split(IdentifierDelimiter);

        // A serial or model that contains the delimiter adds parts, and parsing then returns
        // false.
        if (parts.Length != 3)
        {
            return false;
        }

        serialNumber = parts[0];
        modelNumber = parts[1];
        string[] dimensionParts = parts[2].Split('x');

        if (dimensionParts.Length != 2)
        {
            return false;
        }

        // float.Parse throws on a non-numeric size rather than returning false.
        dimensions = Length2d.FromMillimeters(
            float.Parse(dimensionParts[0]),
            float.Parse(dimensionParts[1]));
        
        return true;
    }
}
