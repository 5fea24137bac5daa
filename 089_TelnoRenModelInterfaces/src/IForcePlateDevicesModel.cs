/*
 * Force plate device list plus a tare request that returns no task to await.
 */
using DynamicData;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.Core.SensorPlate.Versions;

namespace TelnoRen.Model.Interfaces;

public interface IForcePlateDevicesModel : IHardwareDevicesModel<IForcePlateDevice>
{
    void TareConnectedPlatesInBackground();
}
