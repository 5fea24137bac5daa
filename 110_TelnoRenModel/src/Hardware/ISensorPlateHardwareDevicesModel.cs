using MelraLin.Collect.Core;
using TelnoRen.Model.Interfaces;

namespace TelnoRen.Model.Hardware;

/// <summary>
/// The force plates and pressure pads found by the connectivity models, merged into one live list.
/// </summary>
public interface ISensorPlateHardwareDevicesModel : IHardwareDevicesModel<IDataDeviceModel>
{
}
