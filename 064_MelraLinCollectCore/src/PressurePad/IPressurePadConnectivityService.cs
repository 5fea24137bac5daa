using TelnoRen.Collect.HardwareVersions;

namespace MelraLin.Collect.Core.PressurePad;

/// <summary>
/// Publishes the pressure pads that can be reached and their addresses.
/// </summary>
public interface IPressurePadConnectivityService : IHardwareSystemConnectivityService<PressurePadDeviceType, PressurePadIdentifier, PressurePadAddress>
{
}
