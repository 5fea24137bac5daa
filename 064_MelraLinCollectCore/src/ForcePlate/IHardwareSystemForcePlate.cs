using TelnoRen.Collect.HardwareVersions;

namespace MelraLin.Collect.Core.ForcePlate
{
    /// <summary>
    /// A hardware system of force plates: connectivity, initialization and streamers.
    /// </summary>
    public interface IHardwareSystemForcePlate : IHardwareSystemStreamer<ForcePlateDeviceType, ForcePlateIdentifier, ForcePlateAddress, IForcePlateStreamer>
    {
    }
}
