using TelnoRen.Collect.HardwareVersions;

namespace MelraLin.Collect.Core.PressurePad;

/// <summary>
/// A hardware system of pressure pads: connectivity, initialization and streamers.
/// </summary>
public interface IHardwareSystemPressurePad : IHardwareSystemStreamer<PressurePadDeviceType, PressurePadIdentifier, PressurePadAddress, IPressurePadStreamer>
{
}
