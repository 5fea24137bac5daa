using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.Torbetro.Wrappers;

namespace MelraLin.Collect.Torbetro.Extensions;

public static class DeviceExtensions
{
    /// <summary>
    /// The plate's identifier, built from its serial, model number and dimensions.
    /// </summary>
    public static ForcePlateIdentifier ToIdentifier(this Device device) =>
        ForcePlateIdentifierTorbetro.ToIdentifier(device.SerialNumber, device.ModelNumber, device.Dimensions);
}
