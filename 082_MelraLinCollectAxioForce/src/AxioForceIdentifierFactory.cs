using MelraLin.Collect.AxioForce.Wrappers;
using MelraLin.Collect.Core.ForcePlate;
using TelnoRen.Collect.HardwareVersions;

namespace MelraLin.Collect.AxioForce;

/// <summary>
///     Converts AxioForce <see cref="DeviceInfo" /> to application <see cref="ForcePlateIdentifier" />.
/// </summary>
public static class AxioForceIdentifierFactory
{
    /// <summary>
    ///     Converts a <see cref="DeviceInfo" /> to a <see cref="ForcePlateIdentifier" />.
    /// </summary>
    /// <param name="deviceInfo">The AxioForce device info from scanning.</param>
    /// <returns>A <see cref="ForcePlateIdentifier" /> representing this force plate.</returns>
    public static ForcePlateIdentifier ToIdentifier(DeviceInfo deviceInfo)
        => new(
            identifier: deviceInfo.Id,
            type: ForcePlateDeviceType.AxioForce
        );

    /// <summary>
    /// Each device maps to exactly one identifier, because each is treated as a single plate. The
    /// list form lets callers handle devices that map to several plates in the same way.
    /// </summary>
    public static IReadOnlyList<ForcePlateIdentifier> ToIdentifiers(DeviceInfo deviceInfo)
        => [ToIdentifier(deviceInfo)];
}
