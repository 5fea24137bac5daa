/*
 * Bundles a force plate's device type, identifier and address into one immutable value; as a
 * record struct, its equality and hash cover all three stored fields.
 */
using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;
using TelnoRen.Collect.HardwareVersions;

namespace MelraLin.Collect.Core.ForcePlate;

public readonly record struct ForcePlateConnectionInfo :
    IEquatable<ForcePlateConnectionInfo>
{
    private readonly ForcePlateIdentifier _identifier;
    private readonly ForcePlateAddress _address;
    private readonly ForcePlateDeviceType _type;

    /// <summary>
    /// Values are stored as given, and type is not compared with the types that identifier and
    /// address carry.
    /// </summary>
    public ForcePlateConnectionInfo(
        ForcePlateDeviceType type,
        ForcePlateIdentifier identifier,
        ForcePlateAddress address)
    {
        _identifier = identifier;
        _address = address;
        _type = type;
    }

    public ForcePlateIdentifier Identifier => _identifier;

    public ForcePlateAddress Address => _address;

    public ForcePlateDeviceType Type => _type;
}
