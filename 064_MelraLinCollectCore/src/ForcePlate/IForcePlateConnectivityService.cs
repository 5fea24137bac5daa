using TelnoRen.Collect.HardwareVersions;

namespace MelraLin.Collect.Core.ForcePlate
{
    /// <summary>
    /// Publishes the force plates that can be reached and their addresses.
    /// </summary>
    public interface IForcePlateConnectivityService : IHardwareSystemConnectivityService<ForcePlateDeviceType, ForcePlateIdentifier, ForcePlateAddress>
    {
    }
}
