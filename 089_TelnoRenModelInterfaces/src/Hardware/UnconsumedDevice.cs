/*
 * Describes a device by its type, type name and identifier, all three of which are required.
 */
namespace TelnoRen.Model.Interfaces.Hardware;

public sealed record UnconsumedDevice
{
    public required string DeviceType { get; init; }
    public required string Identifier { get; init; }
    public required string DeviceTypeName { get; init; }
}
