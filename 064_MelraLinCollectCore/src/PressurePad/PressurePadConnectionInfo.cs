using System.Diagnostics;
using TelnoRen.Collect.HardwareVersions;


namespace MelraLin.Collect.Core.PressurePad;


/// <summary>
/// Pressure pad connection info
/// </summary>
[DebuggerDisplay("{Type} {Identifier} {Address}")]
public struct PressurePadConnectionInfo
{
    /// <summary>
    /// Type is stored separately from Address.Type, and the constructor does not check that the two
    /// agree.
    /// </summary>
    public PressurePadConnectionInfo(
        PressurePadDeviceType type, PressurePadIdentifier identifier,
        PressurePadAddress address)
    {
        Identifier = identifier;
        Address = address;
        Type = type;
    }

    /// <summary>
    /// Identification
    /// </summary>
    public PressurePadIdentifier Identifier { get; }

    /// <summary>
    /// Connection address
    /// </summary>
    public PressurePadAddress Address { get; }

    /// <summary>
    /// Device type
    /// </summary>
    public PressurePadDeviceType Type { get; }
}
