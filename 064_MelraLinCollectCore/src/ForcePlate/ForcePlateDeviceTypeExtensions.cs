using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;
using TelnoRen.Collect.HardwareVersions;

namespace MelraLin.Collect.Core.ForcePlate;

public static class ForcePlateDeviceTypeExtensions
{
    /// <summary>
    /// Maps a device type to its data format: NI9237 uses V1, AxioForce and Torbetro use V2.
    /// </summary>
    public static ForcePlateDataVersion GetVersionFromType(this ForcePlateDeviceType type)
    {
        return type switch
        {
            ForcePlateDeviceType.NI9237 => ForcePlateDataVersion.V1,
            ForcePlateDeviceType.AxioForce or ForcePlateDeviceType.Torbetro => ForcePlateDataVersion.V2,
            _ => throw new ArgumentOutOfRangeException(nameof(type), type, null),
        };
    }
}
