using MelraLin.Collect.Core.PressurePad;

namespace TelnoRen.Model.Interfaces;

/// <summary>
/// The live list of pressure pad devices found by the connectivity model.
/// </summary>
public interface IPressurePadDevicesModel : IHardwareDevicesModel<IPressurePadDevice>
{
}
